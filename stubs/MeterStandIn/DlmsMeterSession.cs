// Stand-in for a device: one association of the DLMS/COSEM meter stand-in (security, keys, frame
// counters, block transfer state): AARQ/RLRQ, GET/SET/ACTION (LN), READ/WRITE (SN), ciphered APDUs.
// No reference to the library.
using System.Security.Cryptography;

namespace MeterStandIn
{
	public sealed class DlmsMeterSession
	{
		// conformance the meter offers: LN = priority-mgmt, attribute0-get, block transfer (get/set/action),
		// multiple-references, get, set, selective-access, event-notification, action; SN = read, write,
		// block transfer (read/write), multiple-references, parameterized-access
		static readonly byte[] LnConformance = { 0x00, 0x7E, 0x1F }, SnConformance = { 0x18, 0x1A, 0x20 };

		readonly DlmsMeter meter;
		bool associated, shortNames, authenticated;
		int mechanism;
		byte[] clientTitle, dedicatedKey, stoc, ctos;
		int clientMaxPdu;
		long lastClientCounter = -1;
		bool ciphered;					// the request being handled came ciphered
		byte[] longData;				// long GET/READ reply being sent in blocks
		int longPos;
		uint longBlock;
		List<byte> blockData;			// SET/ACTION/WRITE parameters being received in blocks
		uint blockNumber;
		List<Target> blockTargets;
		bool blockList;

		sealed class Target
		{
			public ushort ClassId;
			public byte[] LogicalName;
			public int Id;
			public byte Selector;
			public Ax Parameter;
			public DlmsMeter.CosemObject Object;
		}

		public DlmsMeterSession(DlmsMeter meter)
		{
			this.meter = meter;
		}

		/// <summary>True after an accepted AARQ until RLRQ (or the next AARQ).</summary>
		public bool Associated => associated;

		/// <summary>The reply APDU for one request APDU (no LLC, no wrapper), or null when no reply is due.</summary>
		public byte[] HandleApdu(byte[] apdu)
		{
			if (apdu == null || apdu.Length == 0)
				return null;
			lock (meter)
			{
				List<Action> after = new List<Action>();
				try
				{
					byte[] reply = Handle(apdu, after);
					after.ForEach(a => a());
					return reply;
				}
				catch (Exception e) when (!(e is OutOfMemoryException))
				{
					Console.Error.WriteLine("DLMS stand-in: cannot handle " + Convert.ToHexString(apdu) + ": " + e.Message);
					return new byte[] { 0xD8, 0x02, 0x03 };	// exception-response: service-unknown, other-reason
				}
			}
		}

		byte[] Handle(byte[] a, List<Action> after)
		{
			ciphered = false;
			if (a[0] == 0x60)
				return Aarq(a);
			if (a[0] == 0x62)
			{
				associated = false;
				return new byte[] { 0x63, 0x03, 0x80, 0x01, 0x00 };
			}
			if (!associated)
				return new byte[] { 0xD8, 0x01, 0x01 };	// service-not-allowed, operation-not-possible
			int protection = Protection(a[0]);
			if (protection == 0)
				return Xdlms(a, after);
			ciphered = true;
			byte sc;
			byte[] plain = Unprotect(a, protection, out sc, out byte[] error);
			if (plain == null)
				return error;
			if (plain.Length == 0 || plain[0] != Plain(a[0]))
				return new byte[] { 0xD8, 0x01, 0x05 };
			byte[] reply = Xdlms(plain, after);
			return reply == null || reply[0] == 0xD8 ? reply : Protect(reply, protection, sc);
		}

		/// <summary>0 = plain, 1 = global key (glo-), 2 = dedicated key (ded-).</summary>
		static int Protection(byte tag) => tag >= 0x21 && tag < 0x40 || tag >= 0xC8 && tag < 0xD0 ? 1 : tag >= 0x41 && tag < 0x60 || tag >= 0xD0 && tag < 0xD8 ? 2 : 0;
		static byte Plain(byte tag) => (byte) (tag >= 0xC8 ? (tag >= 0xD0 ? tag - 16 : tag - 8) : (tag >= 0x41 ? tag - 64 : tag - 32));
		static byte Protected(byte tag, int protection) => (byte) (tag >= 0xC0 ? tag + 8 * protection : tag + 32 * protection);

		byte[] Key(int protection, byte sc) => protection == 2 ? dedicatedKey : (sc & 0x40) != 0 ? meter.GlobalBroadcastKey : meter.GlobalUnicastKey;

		/// <summary>Deciphers tag | length | SC | FC | text (IV = client system title | FC, AAD = SC | AK [| APDU]).</summary>
		byte[] Unprotect(byte[] a, int protection, out byte sc, out byte[] error)
		{
			int i = 1;
			int length = Ax.ReadLength(a, ref i);
			sc = a[i];
			uint fc = (uint) Ax.Parse(new byte[] { 6, a[i + 1], a[i + 2], a[i + 3], a[i + 4] }).Num;
			byte[] text = a.Skip(i + 5).Take(length - 5).ToArray();
			error = new byte[] { 0xD8, 0x01, 0x05 };	// deciphering-error
			byte[] key = Key(protection, sc);
			if (clientTitle == null || key == null || text.Length != length - 5)
				return null;
			if (fc <= lastClientCounter)
			{
				error = new byte[] { 0xD8, 0x01, 0x06 }.Concat(Ax.Be(lastClientCounter + 1, 4)).ToArray();	// invocation-counter-error
				return null;
			}
			byte[] iv = clientTitle.Concat(Ax.Be(fc, 4)).ToArray();
			byte[] aad = new[] { sc }.Concat(meter.AuthenticationKey).ToArray();
			bool encrypted = (sc & 0x20) != 0, authenticated = (sc & 0x10) != 0;
			byte[] plain = text;
			if (encrypted && authenticated)
				plain = DlmsCrypto.GcmDecrypt(key, iv, aad, text);
			else if (encrypted)
				plain = DlmsCrypto.Ctr(key, iv, text);
			else if (authenticated)
			{
				plain = text.Take(text.Length - 12).ToArray();
				if (!DlmsCrypto.Gcm(key, iv, aad.Concat(plain).ToArray(), Array.Empty<byte>()).AsSpan().SequenceEqual(text.AsSpan(text.Length - 12)))
					plain = null;
			}
			if (plain != null)
				lastClientCounter = fc;
			return plain;
		}

		/// <summary>Ciphers a reply the way the request came: same key set and SC, the meter's system title and invocation counter.</summary>
		byte[] Protect(byte[] plain, int protection, byte sc)
		{
			uint fc = ++meter.InvocationCounter;
			byte[] key = Key(protection, sc);
			byte[] iv = meter.SystemTitle.Concat(Ax.Be(fc, 4)).ToArray();
			byte[] aad = new[] { sc }.Concat(meter.AuthenticationKey).ToArray();
			bool encrypted = (sc & 0x20) != 0, authenticated = (sc & 0x10) != 0;
			byte[] text = encrypted && authenticated ? DlmsCrypto.Gcm(key, iv, aad, plain)
				: encrypted ? DlmsCrypto.Ctr(key, iv, plain)
				: authenticated ? plain.Concat(DlmsCrypto.Gcm(key, iv, aad.Concat(plain).ToArray(), Array.Empty<byte>())).ToArray()
				: plain;
			List<byte> o = new List<byte> { Protected(plain[0], protection) };
			Ax.WriteLength(o, 5 + text.Length);
			o.Add(sc);
			o.AddRange(Ax.Be(fc, 4));
			o.AddRange(text);
			return o.ToArray();
		}

		#region Association

		byte[] Aarq(byte[] a)
		{
			associated = authenticated = false;
			clientTitle = dedicatedKey = stoc = ctos = null;
			lastClientCounter = -1;
			longData = null;
			blockData = null;
			int i = 1;
			int end = Ax.ReadLength(a, ref i) + i;
			byte context = 0;
			byte[] auth = null, userInformation = null;
			mechanism = 0;
			while (i < end)
			{
				byte tag = a[i++];
				int length = Ax.ReadLength(a, ref i);
				byte[] v = a.Skip(i).Take(length).ToArray();
				i += length;
				switch (tag)
				{
					case 0xA1: context = v[v.Length - 1]; break;					// application-context-name
					case 0xA6: clientTitle = v.Skip(2).ToArray(); break;			// calling-AP-title (04 len title)
					case 0x8B: mechanism = v[v.Length - 1]; break;					// mechanism-name
					case 0xAC: auth = v.Skip(2).ToArray(); break;					// calling-authentication-value (80 len value)
					case 0xBE: userInformation = v.Skip(2).ToArray(); break;		// user-information (04 len xDLMS APDU)
				}
			}
			if (context < 1 || context > 4)
				return Aare(context, 1, 2, null);			// application-context-name-not-supported
			shortNames = context % 2 == 0;
			// Mechanisms 2, 3, 4 and 7, which DLMS/COSEM defines (HLS manufacturer-specific, MD5,
			// SHA-1, ECDSA), are refused here as not recognised. Only none, LLS, HLS-GMAC and
			// HLS-SHA-256 are accepted.
			if (mechanism != 0 && mechanism != 1 && mechanism != 5 && mechanism != 6)
				return Aare(context, 1, 0x0B, null);		// authentication-mechanism-name-not-recognised
			if ((context > 2 || mechanism >= 5) && (clientTitle == null || clientTitle.Length != 8))
				return Aare(context, 1, 1, null);			// no-reason-given
			if (mechanism == 1 && (auth == null || !auth.AsSpan().SequenceEqual(Latin1(meter.LlsPassword))))
				return Aare(context, 1, (byte) (auth == null ? 0x0C : 0x0D), null);
			if (mechanism >= 5 && (auth == null || auth.Length < 8))
				return Aare(context, 1, 0x0C, null);		// authentication-mechanism-name-required
			if (userInformation == null || userInformation.Length == 0)
				return Aare(context, 1, 1, null);
			byte sc = 0;
			bool cipheredInitiate = userInformation[0] == 0x21;
			if (cipheredInitiate)
			{
				byte[] plain = Unprotect(userInformation, 1, out sc, out _);
				if (plain == null)
					return Aare(context, 1, 1, ConfirmedServiceError(6, 0));
				userInformation = plain;
			}
			if (userInformation[0] != 0x01)
				return Aare(context, 1, 1, ConfirmedServiceError(6, 0));
			// InitiateRequest: dedicated-key OPTIONAL, response-allowed DEFAULT TRUE, proposed-quality-of-service OPTIONAL,
			// proposed-dlms-version-number, proposed-conformance (5F 1F 04 00 xx xx xx), client-max-receive-pdu-size
			int k = 1;
			if (userInformation[k++] != 0)
			{
				int keyLength = userInformation[k++];
				dedicatedKey = userInformation.Skip(k).Take(keyLength).ToArray();
				k += keyLength;
			}
			k += userInformation[k] != 0 ? 2 : 1;
			k += userInformation[k] != 0 ? 2 : 1;
			byte version = userInformation[k++];
			if (userInformation[k] != 0x5F || userInformation[k + 1] != 0x1F || userInformation[k + 2] != 4)
				return Aare(context, 1, 1, ConfirmedServiceError(6, 0));
			byte[] offered = shortNames ? SnConformance : LnConformance;
			byte[] conformance = Enumerable.Range(0, 3).Select(n => (byte) (userInformation[k + 4 + n] & offered[n])).ToArray();
			clientMaxPdu = (userInformation[k + 7] << 8) | userInformation[k + 8];
			if (version < 6)
				return Aare(context, 1, 1, ConfirmedServiceError(6, 1));		// dlms-version-too-low
			if (conformance.All(b => b == 0))
				return Aare(context, 1, 1, ConfirmedServiceError(6, 2));		// incompatible-conformance
			if (clientMaxPdu != 0 && clientMaxPdu < 12)
				return Aare(context, 1, 1, ConfirmedServiceError(6, 3));		// pdu-size-too-short
			if (clientMaxPdu == 0)
				clientMaxPdu = 0xFFFF;
			byte[] initiateResponse = new byte[] { 0x08, 0x00, 0x06, 0x5F, 0x1F, 0x04, 0x00 }.Concat(conformance)
				.Concat(Ax.Be(meter.MaxPduSize, 2)).Concat(shortNames ? new byte[] { 0xFA, 0x00 } : new byte[] { 0x00, 0x07 }).ToArray();
			if (cipheredInitiate)
				initiateResponse = Protect(initiateResponse, 1, sc);
			associated = true;
			authenticated = mechanism < 5;
			if (mechanism >= 5)
			{
				ctos = auth;
				stoc = RandomNumberGenerator.GetBytes(16);
			}
			return Aare(context, 0, (byte) (mechanism >= 5 ? 0x0E : 0), initiateResponse);
		}

		static byte[] Latin1(string s) => s.Select(c => (byte) c).ToArray();

		static byte[] ConfirmedServiceError(byte service, byte detail) => new byte[] { 0x0E, 0x01, service, detail };	// initiateError

		byte[] Aare(byte context, byte result, byte diagnostic, byte[] userInformation)
		{
			List<byte> o = new List<byte> { 0xA1, 0x09, 0x06, 0x07, 0x60, 0x85, 0x74, 0x05, 0x08, 0x01, context,
				0xA2, 0x03, 0x02, 0x01, result, 0xA3, 0x05, 0xA1, 0x03, 0x02, 0x01, diagnostic };
			if (clientTitle != null)
				o.AddRange(new byte[] { 0xA4, 0x0A, 0x04, 0x08 }.Concat(meter.SystemTitle));
			if (mechanism != 0)
				o.AddRange(new byte[] { 0x88, 0x02, 0x07, 0x80, 0x89, 0x07, 0x60, 0x85, 0x74, 0x05, 0x08, 0x02, (byte) mechanism });
			if (stoc != null && result == 0)
				o.AddRange(new byte[] { 0xAA, (byte) (stoc.Length + 2), 0x80, (byte) stoc.Length }.Concat(stoc));
			if (userInformation != null)
				o.AddRange(new byte[] { 0xBE, (byte) (userInformation.Length + 2), 0x04, (byte) userInformation.Length }.Concat(userInformation));
			List<byte> aare = new List<byte> { 0x61 };
			Ax.WriteLength(aare, o.Count);
			aare.AddRange(o);
			return aare.ToArray();
		}

		/// <summary>reply_to_HLS_authentication: checks f(StoC) from the client and returns f(CtoS).</summary>
		byte ReplyToHls(Ax p, out Ax result)
		{
			result = null;
			if (mechanism < 5)
				return DlmsMeter.ReadWriteDenied;
			if (p.Tag != 0x09)
				return DlmsMeter.TypeUnmatched;
			byte[] proof, reply;
			if (mechanism == 5)	// GMAC: SC | FC | GMAC(SC | AK | challenge) with IV = system title | FC
			{
				if (p.Raw.Length != 17)
					return DlmsMeter.ReadWriteDenied;
				byte sc = p.Raw[0];
				proof = new[] { sc }.Concat(p.Raw.Skip(1).Take(4)).Concat(DlmsCrypto.Gcm(meter.GlobalUnicastKey, clientTitle.Concat(p.Raw.Skip(1).Take(4)).ToArray(),
					new[] { sc }.Concat(meter.AuthenticationKey).Concat(stoc).ToArray(), Array.Empty<byte>())).ToArray();
				uint fc = ++meter.InvocationCounter;
				reply = new[] { sc }.Concat(Ax.Be(fc, 4)).Concat(DlmsCrypto.Gcm(meter.GlobalUnicastKey, meter.SystemTitle.Concat(Ax.Be(fc, 4)).ToArray(),
					new[] { sc }.Concat(meter.AuthenticationKey).Concat(ctos).ToArray(), Array.Empty<byte>())).ToArray();
			}
			else				// SHA-256: client SHA256(secret | ST-C | ST-S | StoC | CtoS), meter SHA256(secret | ST-S | ST-C | CtoS | StoC)
			{
				byte[] secret = Latin1(meter.HlsSecret);
				proof = SHA256.HashData(secret.Concat(clientTitle).Concat(meter.SystemTitle).Concat(stoc).Concat(ctos).ToArray());
				reply = SHA256.HashData(secret.Concat(meter.SystemTitle).Concat(clientTitle).Concat(ctos).Concat(stoc).ToArray());
			}
			if (!proof.AsSpan().SequenceEqual(p.Raw))
				return DlmsMeter.ReadWriteDenied;
			authenticated = true;
			result = Ax.Oct(reply);
			return DlmsMeter.Success;
		}

		#endregion

		#region xDLMS services

		int Limit => Math.Min(clientMaxPdu, meter.MaxPduSize) - (ciphered ? 24 : 0);

		byte[] Xdlms(byte[] a, List<Action> after)
		{
			if (shortNames)
				return a[0] == 0x05 ? Read(a) : a[0] == 0x06 ? Write(a) : new byte[] { 0xD8, 0x02, 0x02 };
			byte[] reply = a[0] == 0xC0 ? Get(a) : a[0] == 0xC1 ? Set(a) : a[0] == 0xC3 ? Action(a, after) : new byte[] { 0xD8, 0x02, 0x02 };
			return reply[0] != 0xD8 && (a[2] & 0x40) == 0 ? null : reply;	// unconfirmed (broadcast) requests get no reply
		}

		static byte[] Concat(params IEnumerable<byte>[] parts) => parts.SelectMany(p => p).ToArray();

		Target ReadTarget(byte[] a, ref int i, bool selection)
		{
			Target t = new Target { ClassId = (ushort) ((a[i] << 8) | a[i + 1]), LogicalName = a.Skip(i + 2).Take(6).ToArray(), Id = (sbyte) a[i + 8] };
			i += 9;
			if (selection && a[i++] != 0)
			{
				t.Selector = a[i++];
				t.Parameter = Ax.Parse(a, ref i);
			}
			t.Object = meter.Find(t.ClassId, t.LogicalName);
			return t;
		}

		bool Allowed(Target t, bool method) => authenticated || method && t.ClassId == 15 && t.Id == 1;

		/// <summary>Get-Data-Result: 00 Data or 01 data-access-result.</summary>
		byte[] ReadResult(Target t)
		{
			byte[] data = null;
			byte dar = t.Object == null ? DlmsMeter.ObjectUndefined : !Allowed(t, false) ? DlmsMeter.ReadWriteDenied : meter.Read(t.Object, t.Id, t.Selector, t.Parameter, out data);
			return dar == DlmsMeter.Success ? Concat(new byte[] { 0 }, data) : new byte[] { 1, dar };
		}

		byte WriteValue(Target t, Ax value) => t.Object == null ? DlmsMeter.ObjectUndefined : !Allowed(t, false) ? DlmsMeter.ReadWriteDenied : meter.Write(t.Object, t.Id, value);

		byte[] Get(byte[] a)
		{
			byte invoke = a[2];
			int i = 3;
			if (a[1] == 0x02)		// get-request-next
			{
				uint block = (uint) Ax.Parse(new byte[] { 6, a[3], a[4], a[5], a[6] }).Num;
				if (longData == null || block != longBlock)
				{
					byte dar = longData == null ? DlmsMeter.NoLongInProgress : DlmsMeter.BlockNumberInvalid;
					longData = null;
					return Concat(new byte[] { 0xC4, 0x02, invoke, 1 }, Ax.Be(block, 4), new byte[] { 1, dar });
				}
				return NextBlock(invoke, false);
			}
			longData = null;
			if (a[1] == 0x01)
			{
				byte[] result = ReadResult(ReadTarget(a, ref i, true));
				byte[] reply = Concat(new byte[] { 0xC4, 0x01, invoke }, result);
				return reply.Length <= Limit || result[0] != 0 ? reply : FirstBlock(invoke, result.Skip(1).ToArray(), false);
			}
			if (a[1] == 0x03)
			{
				int count = Ax.ReadLength(a, ref i);
				List<byte> body = new List<byte>();
				Ax.WriteLength(body, count);
				for (int n = 0; n < count; n++)
					body.AddRange(ReadResult(ReadTarget(a, ref i, true)));
				byte[] reply = Concat(new byte[] { 0xC4, 0x03, invoke }, body);
				return reply.Length <= Limit ? reply : FirstBlock(invoke, body.ToArray(), false);
			}
			return new byte[] { 0xD8, 0x02, 0x02 };
		}

		byte[] FirstBlock(byte invoke, byte[] data, bool read)
		{
			longData = data;
			longPos = 0;
			longBlock = 0;
			return NextBlock(invoke, read);
		}

		/// <summary>GET: C4 02 invoke | last | block (4) | 00 raw-data; READ: 0C 01 02 | last | block (2) | raw-data.</summary>
		byte[] NextBlock(byte invoke, bool read)
		{
			int size = Math.Min(Math.Max(1, Limit - 16), longData.Length - longPos);
			byte[] chunk = longData.Skip(longPos).Take(size).ToArray();
			longPos += size;
			longBlock++;
			byte last = (byte) (longPos >= longData.Length ? 1 : 0);
			List<byte> o = new List<byte>(read ? new byte[] { 0x0C, 0x01, 0x02, last, (byte) (longBlock >> 8), (byte) longBlock }
				: Concat(new byte[] { 0xC4, 0x02, invoke, last }, Ax.Be(longBlock, 4), new byte[] { 0 }));
			Ax.WriteLength(o, chunk.Length);
			o.AddRange(chunk);
			if (last == 1)
				longData = null;
			return o.ToArray();
		}

		/// <summary>DataBlock-SA: last-block, block-number (4), raw-data.</summary>
		static (bool last, uint block, byte[] raw) ReadBlock(byte[] a, ref int i)
		{
			bool last = a[i] != 0;
			uint block = (uint) Ax.Parse(new byte[] { 6, a[i + 1], a[i + 2], a[i + 3], a[i + 4] }).Num;
			i += 5;
			int length = Ax.ReadLength(a, ref i);
			byte[] raw = a.Skip(i).Take(length).ToArray();
			i += length;
			return (last, block, raw);
		}

		/// <summary>Takes one received block; null when the whole data is in, else the error/next reply is set.</summary>
		bool TakeBlock(bool first, (bool last, uint block, byte[] raw) b)
		{
			if (first)
				blockData = new List<byte>();
			if (blockData == null || b.block != (first ? 1 : blockNumber + 1))
				return false;
			blockNumber = b.block;
			blockData.AddRange(b.raw);
			return true;
		}

		byte[] Set(byte[] a)
		{
			byte invoke = a[2];
			int i = 3;
			switch (a[1])
			{
				case 0x01:
				{
					Target t = ReadTarget(a, ref i, true);
					return new byte[] { 0xC5, 0x01, invoke, WriteValue(t, Ax.Parse(a, ref i)) };
				}
				case 0x04:
				{
					int count = Ax.ReadLength(a, ref i);
					List<Target> targets = Enumerable.Range(0, count).Select(n => ReadTarget(a, ref i, true)).ToList();
					Ax.ReadLength(a, ref i);
					List<byte> o = new List<byte> { 0xC5, 0x05, invoke };
					Ax.WriteLength(o, count);
					foreach (Target t in targets)
						o.Add(WriteValue(t, Ax.Parse(a, ref i)));
					return o.ToArray();
				}
				case 0x02:
				case 0x05:
				{
					blockList = a[1] == 0x05;
					int count = blockList ? Ax.ReadLength(a, ref i) : 1;
					blockTargets = Enumerable.Range(0, count).Select(n => ReadTarget(a, ref i, true)).ToList();
					return SetBlock(invoke, true, ReadBlock(a, ref i));
				}
				case 0x03:
					return SetBlock(invoke, false, ReadBlock(a, ref i));
			}
			return new byte[] { 0xD8, 0x02, 0x02 };
		}

		byte[] SetBlock(byte invoke, bool first, (bool last, uint block, byte[] raw) b)
		{
			if (!TakeBlock(first, b))
			{
				byte dar = blockData == null ? (byte) 18 : DlmsMeter.BlockNumberInvalid;	// no-long-set-in-progress
				blockData = null;
				return Concat(new byte[] { 0xC5, 0x03, invoke, dar }, Ax.Be(b.block, 4));
			}
			if (!b.last)
				return Concat(new byte[] { 0xC5, 0x02, invoke }, Ax.Be(b.block, 4));
			byte[] data = blockData.ToArray();
			blockData = null;
			int i = 0;
			if (!blockList)
				return Concat(new byte[] { 0xC5, 0x03, invoke, WriteValue(blockTargets[0], Ax.Parse(data, ref i)) }, Ax.Be(b.block, 4));
			int count = Ax.ReadLength(data, ref i);
			List<byte> o = new List<byte> { 0xC5, 0x04, invoke };
			Ax.WriteLength(o, count);
			for (int n = 0; n < count; n++)
				o.Add(WriteValue(blockTargets[n], Ax.Parse(data, ref i)));
			return Concat(o, Ax.Be(b.block, 4));
		}

		/// <summary>Action-Response-With-Optional-Data: result, then 00 or 01 Get-Data-Result.</summary>
		byte[] Invoke(Target t, Ax p, List<Action> after)
		{
			Ax result = null;
			byte r = t.Object == null ? DlmsMeter.ObjectUndefined : !Allowed(t, true) ? DlmsMeter.ReadWriteDenied
				: t.ClassId == 15 && t.Id == 1 ? ReplyToHls(p, out result) : meter.Invoke(t.Object, t.Id, p, out result, after);
			return result == null ? new byte[] { r, 0 } : Concat(new byte[] { r, 1, 0 }, result.Encode());
		}

		byte[] Action(byte[] a, List<Action> after)
		{
			byte invoke = a[2];
			int i = 3;
			switch (a[1])
			{
				case 0x01:
				{
					Target t = ReadTarget(a, ref i, false);
					Ax p = a[i++] != 0 ? Ax.Parse(a, ref i) : Ax.Null;
					return Concat(new byte[] { 0xC7, 0x01, invoke }, Invoke(t, p, after));
				}
				case 0x03:
				{
					int count = Ax.ReadLength(a, ref i);
					List<byte> o = new List<byte> { 0xC7, 0x03, invoke };
					Ax.WriteLength(o, count);
					List<(Target t, Ax p)> calls = new List<(Target, Ax)>();
					for (int n = 0; n < count; n++)
					{
						Target t = ReadTarget(a, ref i, false);
						calls.Add((t, a[i++] != 0 ? Ax.Parse(a, ref i) : Ax.Null));
					}
					foreach (var c in calls)
						o.AddRange(Invoke(c.t, c.p, after));
					return o.ToArray();
				}
				case 0x04:
				case 0x05:
				{
					blockList = a[1] == 0x05;
					int count = blockList ? Ax.ReadLength(a, ref i) : 1;
					blockTargets = Enumerable.Range(0, count).Select(n => ReadTarget(a, ref i, false)).ToList();
					return ActionBlock(invoke, true, ReadBlock(a, ref i), after);
				}
				case 0x06:
					return ActionBlock(invoke, false, ReadBlock(a, ref i), after);
				case 0x02:		// action-request-next-pblock: the meter sends no long action replies
					return new byte[] { 0xC7, 0x01, invoke, DlmsMeter.NoLongInProgress, 0 };
			}
			return new byte[] { 0xD8, 0x02, 0x02 };
		}

		byte[] ActionBlock(byte invoke, bool first, (bool last, uint block, byte[] raw) b, List<Action> after)
		{
			if (!TakeBlock(first, b))
			{
				blockData = null;
				return new byte[] { 0xC7, 0x01, invoke, first ? DlmsMeter.OtherReason : DlmsMeter.NoLongInProgress, 0 };
			}
			if (!b.last)
				return Concat(new byte[] { 0xC7, 0x04, invoke }, Ax.Be(b.block, 4));	// action-response-next-pblock
			byte[] data = blockData.ToArray();
			blockData = null;
			int i = 0;
			if (!blockList)
				return Concat(new byte[] { 0xC7, 0x01, invoke }, Invoke(blockTargets[0], Ax.Parse(data, ref i), after));
			int count = Ax.ReadLength(data, ref i);
			List<byte> o = new List<byte> { 0xC7, 0x03, invoke };
			Ax.WriteLength(o, count);
			for (int n = 0; n < count; n++)
				o.AddRange(Invoke(blockTargets[n], Ax.Parse(data, ref i), after));
			return o.ToArray();
		}

		#endregion

		#region Short names

		Target ShortNameTarget(int name)
		{
			DlmsMeter.CosemObject o = meter.FindShortName(name, out int attribute);
			return new Target { Object = o, Id = attribute, ClassId = o?.ClassId ?? 0 };
		}

		/// <summary>READ: 05 count { 02 name | 04 name selector Data | 05 block (2) } -> 0C count { 00 Data | 01 dar }.</summary>
		byte[] Read(byte[] a)
		{
			int i = 1;
			int count = Ax.ReadLength(a, ref i);
			if (a[i] == 0x05)		// block-number-access: next block of a long reply
			{
				int block = (a[i + 1] << 8) | a[i + 2];
				if (longData == null || block != longBlock)
				{
					longData = null;
					return new byte[] { 0x0C, 0x01, 0x01, DlmsMeter.BlockNumberInvalid };
				}
				return NextBlock(0, true);
			}
			longData = null;
			List<byte> body = new List<byte>();
			Ax.WriteLength(body, count);
			for (int n = 0; n < count; n++)
			{
				byte choice = a[i++];
				if (choice != 0x02 && choice != 0x04)
					return new byte[] { 0xD8, 0x02, 0x02 };
				Target t = ShortNameTarget((a[i] << 8) | a[i + 1]);
				i += 2;
				if (choice == 0x04)
				{
					t.Selector = a[i++];
					t.Parameter = Ax.Parse(a, ref i);
				}
				body.AddRange(ReadResult(t));
			}
			byte[] reply = Concat(new byte[] { 0x0C }, body);
			return reply.Length <= Limit ? reply : FirstBlock(0, body.ToArray(), true);
		}

		/// <summary>WRITE: 06 count { 02 name } count { Data } -> 0D count { 00 | 01 dar }; 06 01 07 last block (2) 01 09 raw for blocks.</summary>
		byte[] Write(byte[] a)
		{
			int i = 1;
			int count = Ax.ReadLength(a, ref i);
			if (a[i] == 0x07)		// write-data-block-access
			{
				bool last = a[i + 1] != 0;
				int block = (a[i + 2] << 8) | a[i + 3];
				i += 4;
				Ax.ReadLength(a, ref i);
				Ax raw = Ax.Parse(a, ref i);
				if (!TakeBlock(block == 1, (last, (uint) block, raw.Raw)))
				{
					blockData = null;
					return new byte[] { 0x0D, 0x01, 0x01, DlmsMeter.BlockNumberInvalid };
				}
				if (!last)
					return new byte[] { 0x0D, 0x01, 0x02, (byte) (block >> 8), (byte) block };
				byte[] whole = Concat(new byte[] { 0x06 }, blockData);
				blockData = null;
				return Write(whole);
			}
			List<Target> targets = new List<Target>();
			for (int n = 0; n < count; n++)
			{
				if (a[i++] != 0x02)
					return new byte[] { 0xD8, 0x02, 0x02 };
				targets.Add(ShortNameTarget((a[i] << 8) | a[i + 1]));
				i += 2;
			}
			Ax.ReadLength(a, ref i);
			List<byte> o = new List<byte> { 0x0D };
			Ax.WriteLength(o, count);
			foreach (Target t in targets)
			{
				byte dar = WriteValue(t, Ax.Parse(a, ref i));
				o.AddRange(dar == DlmsMeter.Success ? new byte[] { 0 } : new byte[] { 1, dar });
			}
			return o.ToArray();
		}

		#endregion
	}

	/// <summary>Stand-in plumbing: AES-GCM with a 12-byte tag, GCM without tag (counter mode), AES key unwrap (RFC 3394).</summary>
	internal static class DlmsCrypto
	{
		/// <summary>Ciphertext followed by the 12-byte tag (empty plaintext = GMAC).</summary>
		public static byte[] Gcm(byte[] key, byte[] iv, byte[] aad, byte[] plain)
		{
			byte[] text = new byte[plain.Length], tag = new byte[12];
			using (AesGcm gcm = new AesGcm(key, 12))
				gcm.Encrypt(iv, plain, text, tag, aad);
			return text.Concat(tag).ToArray();
		}

		public static byte[] GcmDecrypt(byte[] key, byte[] iv, byte[] aad, byte[] textAndTag)
		{
			if (textAndTag.Length < 12)
				return null;
			byte[] plain = new byte[textAndTag.Length - 12];
			try
			{
				using (AesGcm gcm = new AesGcm(key, 12))
					gcm.Decrypt(iv, textAndTag.AsSpan(0, plain.Length), textAndTag.AsSpan(plain.Length), plain, aad);
				return plain;
			}
			catch (CryptographicException)
			{
				return null;
			}
		}

		/// <summary>The GCM keystream without a tag: counter blocks IV | 2, IV | 3, ...</summary>
		public static byte[] Ctr(byte[] key, byte[] iv, byte[] data)
		{
			using Aes aes = Aes.Create();
			aes.Key = key;
			byte[] o = new byte[data.Length];
			for (int n = 0; n < data.Length; n += 16)
			{
				byte[] stream = aes.EncryptEcb(iv.Concat(Ax.Be(2 + n / 16, 4)).ToArray(), PaddingMode.None);
				for (int k = n; k < Math.Min(n + 16, data.Length); k++)
					o[k] = (byte) (data[k] ^ stream[k - n]);
			}
			return o;
		}

		/// <summary>RFC 3394 unwrap; null when the integrity check fails.</summary>
		public static byte[] Unwrap(byte[] kek, byte[] c)
		{
			if (c.Length < 24 || c.Length % 8 != 0)
				return null;
			using Aes aes = Aes.Create();
			aes.Key = kek;
			int n = c.Length / 8 - 1;
			byte[] a = c.Take(8).ToArray();
			byte[][] r = Enumerable.Range(1, n).Select(k => c.Skip(8 * k).Take(8).ToArray()).ToArray();
			for (int j = 5; j >= 0; j--)
				for (int k = n; k >= 1; k--)
				{
					byte[] t = Ax.Be(n * j + k, 8);
					byte[] b = aes.DecryptEcb(a.Select((x, m) => (byte) (x ^ t[m])).Concat(r[k - 1]).ToArray(), PaddingMode.None);
					a = b.Take(8).ToArray();
					r[k - 1] = b.Skip(8).ToArray();
				}
			return a.All(x => x == 0xA6) ? r.SelectMany(x => x).ToArray() : null;
		}
	}
}
