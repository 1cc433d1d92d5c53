// Stand-in for a device: the object table of a DLMS/COSEM meter (logical name, class id, attribute
// values as A-XDR data), its keys and passwords, and what its methods do to the table. No reference
// to the library; DlmsMeterSession speaks the APDUs, DlmsWrapperPort and DlmsHdlcPort the links.
using System.Security.Cryptography;

namespace MeterStandIn
{
	public sealed class DlmsMeter
	{
		/// <summary>One COSEM object: attribute values are A-XDR data (tag first).</summary>
		public sealed class CosemObject
		{
			public ushort ClassId;
			public byte Version;
			public byte[] LogicalName;
			/// <summary>Short name (SN referencing); attribute n sits at BaseName + 8*(n-1); 0 = not visible in SN.</summary>
			public ushort BaseName;
			/// <summary>Number of methods (1..Methods) listed in the access rights.</summary>
			public int Methods;
			public SortedDictionary<int, byte[]> Attributes = new SortedDictionary<int, byte[]>();
			public HashSet<int> Writable = new HashSet<int>();
			public string Obis => string.Join(".", LogicalName);
		}

		// data-access-result / action-result values
		internal const byte Success = 0, ReadWriteDenied = 3, ObjectUndefined = 4, TypeUnmatched = 12,
			NoLongInProgress = 16, BlockNumberInvalid = 19, OtherReason = 250;

		public List<CosemObject> Objects { get; } = new List<CosemObject>();
		/// <summary>LLS password (mechanism 1). Default "12345678".</summary>
		public string LlsPassword { get; set; } = "12345678";
		/// <summary>HLS secret for mechanism 6 (SHA-256); set by change_HLS_secret. Default "HlsSecret0123456".</summary>
		public string HlsSecret { get; set; } = "HlsSecret0123456";
		/// <summary>Server system title. Default 4D 53 49 00 00 00 00 01 ("MSI" + 00000001).</summary>
		public byte[] SystemTitle { get; set; } = { 0x4D, 0x53, 0x49, 0x00, 0x00, 0x00, 0x00, 0x01 };
		/// <summary>Global unicast encryption key (key id 0). Default 00 01 02 .. 0F.</summary>
		public byte[] GlobalUnicastKey { get; set; } = Seq(0x00);
		/// <summary>Global broadcast encryption key (key id 1), used when the SC key-set bit is 1. Default 10 11 .. 1F.</summary>
		public byte[] GlobalBroadcastKey { get; set; } = Seq(0x10);
		/// <summary>Authentication key (key id 2). Default D0 D1 .. DF.</summary>
		public byte[] AuthenticationKey { get; set; } = Seq(0xD0);
		/// <summary>Master key, KEK (key id 3), unwraps transferred keys. Default 00 11 22 .. FF.</summary>
		public byte[] MasterKey { get; set; } = Enumerable.Range(0, 16).Select(i => (byte) (i * 0x11)).ToArray();
		/// <summary>Invocation counter of the meter's own protected APDUs (incremented before each use).</summary>
		public uint InvocationCounter { get; set; }
		/// <summary>Max APDU size the meter receives and sends (longer replies go in blocks). Default 1024.</summary>
		public ushort MaxPduSize { get; set; } = 1024;
		/// <summary>Max HDLC information field length the meter proposes for both directions. Default 128.</summary>
		public ushort HdlcMaxInformationLength { get; set; } = 128;
		/// <summary>Meter clock = UTC now + ClockOffset (set by writing clock time).</summary>
		public TimeSpan ClockOffset { get; set; }
		/// <summary>The image joined by image_verify, and the one last activated.</summary>
		public byte[] Image { get; private set; }
		public byte[] ActiveImage { get; private set; }

		/// <summary>Start of the profile buffer rows (UTC, one row per 15 minutes).</summary>
		public static readonly DateTime ProfileStart = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		public const int ProfileRows = 48;

		byte[] imageId;
		long imageSize;
		byte[][] imageBlocks;

		public DlmsMeter()
		{
			Add(15, 1, "0.0.40.0.0.255", 0, 2, (2, null, false), (8, Ax.Enum(2), false), (9, Ax.Oct(Ln("0.0.43.0.0.255")), false));
			Add(12, 1, "0.0.40.0.0.255", 0xFA00, 0, (2, null, false));
			Add(1, 0, "0.0.96.1.0.255", 0x0100, 0, (2, Ax.Oct("MSI00000001".Select(c => (byte) c).ToArray()), true));
			Add(8, 0, "0.0.1.0.0.255", 0x0200, 0, (2, null, true), (3, Ax.I16(0), true), (4, Ax.U8(0), false),
				(5, Ax.Oct(new byte[] { 0xFF, 0xFF, 3, 0xFE, 7, 2, 0, 0, 0, 0x80, 0, 0 }), true),
				(6, Ax.Oct(new byte[] { 0xFF, 0xFF, 10, 0xFE, 7, 3, 0, 0, 0, 0x80, 0, 0 }), true),
				(7, Ax.I8(60), true), (8, Ax.Bool(false), true), (9, Ax.Enum(1), false));
			Add(3, 0, "1.0.1.8.0.255", 0x0300, 0, (2, Ax.U32(100000 + 250 * ProfileRows), false), (3, Ax.Struct(Ax.I8(0), Ax.Enum(30)), false));
			Add(70, 0, "0.0.96.3.10.255", 0x0400, 2, (2, Ax.Bool(true), false), (3, Ax.Enum(1), false), (4, Ax.Enum(1), true));
			Ax[] columns = { Column(8, "0.0.1.0.0.255", 2), Column(3, "1.0.1.8.0.255", 2), Column(70, "0.0.96.3.10.255", 3) };
			Add(7, 1, "1.0.99.1.0.255", 0x0500, 0,
				(2, Ax.Arr(Enumerable.Range(0, ProfileRows).Select(i => Ax.Struct(Ax.Oct(TimeBytes(ProfileStart.AddMinutes(15 * i))),
					Ax.U32(100000 + 250 * i), Ax.Enum(i % 24 == 23 ? 0 : 1)))), false),
				(3, Ax.Arr(columns), false), (4, Ax.U32(900), true), (5, Ax.Enum(1), false),
				(6, Ax.Struct(Ax.U16(0), Ax.Oct(new byte[6]), Ax.I8(0), Ax.U16(0)), false), (7, null, false), (8, Ax.U32(96), false));
			Add(64, 0, "0.0.43.0.0.255", 0x0600, 2, (2, Ax.Enum(0), false), (3, Ax.Enum(0), false), (4, Ax.Oct(new byte[8]), false), (5, null, false));
			Add(18, 0, "0.0.44.0.0.255", 0x0700, 4, (2, Ax.U32(128), false), (3, Ax.BitString(new bool[0]), false), (4, Ax.U32(0), false),
				(5, Ax.Bool(true), true), (6, Ax.Enum(0), false), (7, Ax.Arr(new Ax[0]), false));
		}

		static byte[] Seq(int first) => Enumerable.Range(first, 16).Select(i => (byte) i).ToArray();
		public static byte[] Ln(string obis) => obis.Split('.').Select(byte.Parse).ToArray();
		static Ax Column(int classId, string obis, int attribute) => Ax.Struct(Ax.U16(classId), Ax.Oct(Ln(obis)), Ax.I8(attribute), Ax.U16(0));

		/// <summary>Adds an object; attribute 1 (logical name) is added here. A null value marks an attribute the meter computes.</summary>
		public CosemObject Add(ushort classId, byte version, string obis, ushort baseName, int methods, params (int id, Ax value, bool writable)[] attributes)
		{
			CosemObject o = new CosemObject { ClassId = classId, Version = version, LogicalName = Ln(obis), BaseName = baseName, Methods = methods };
			o.Attributes[1] = Ax.Oct(o.LogicalName).Encode();
			foreach (var a in attributes)
			{
				o.Attributes[a.id] = a.value?.Encode();
				if (a.writable)
					o.Writable.Add(a.id);
			}
			Objects.Add(o);
			return o;
		}

		public CosemObject Find(ushort classId, string obis) => Find(classId, Ln(obis));
		internal CosemObject Find(ushort classId, byte[] ln) => Objects.FirstOrDefault(o => o.ClassId == classId && o.LogicalName.AsSpan().SequenceEqual(ln));
		internal CosemObject FindShortName(int name, out int attribute)
		{
			attribute = 0;
			foreach (CosemObject o in Objects)
				if (o.BaseName != 0 && o.ClassId != 15 && name >= o.BaseName && (name - o.BaseName) % 8 == 0 && o.Attributes.ContainsKey((name - o.BaseName) / 8 + 1))
				{
					attribute = (name - o.BaseName) / 8 + 1;
					return o;
				}
			return null;
		}

		/// <summary>The current value of an attribute as A-XDR data (computed ones included), or null.</summary>
		public byte[] GetAttribute(ushort classId, string obis, int attribute)
		{
			CosemObject o = Find(classId, obis);
			return o != null && Read(o, attribute, 0, null, out byte[] data) == Success ? data : null;
		}

		public void SetAttribute(ushort classId, string obis, int attribute, byte[] axdr) => Find(classId, obis).Attributes[attribute] = axdr;

		/// <summary>date-time as 12 bytes, UTC (deviation 0), status 0.</summary>
		public static byte[] TimeBytes(DateTime utc)
		{
			int dow = (int) utc.DayOfWeek;
			return new byte[] { (byte) (utc.Year >> 8), (byte) utc.Year, (byte) utc.Month, (byte) utc.Day, (byte) (dow == 0 ? 7 : dow),
				(byte) utc.Hour, (byte) utc.Minute, (byte) utc.Second, (byte) (utc.Millisecond / 10), 0, 0, 0 };
		}

		/// <summary>date-time (12 bytes) to UTC: deviation is the offset of local time from UTC in minutes (0x8000 = not given).</summary>
		internal static DateTime FromTimeBytes(byte[] r)
		{
			DateTime t = new DateTime((r[0] << 8) | r[1], r[2], r[3], r[5], r[6], r[7], DateTimeKind.Utc);
			if (r[8] != 0xFF)
				t = t.AddMilliseconds(r[8] * 10);
			short deviation = (short) ((r[9] << 8) | r[10]);
			return deviation == -0x8000 ? t : t.AddMinutes(-deviation);
		}

		internal byte Read(CosemObject o, int attribute, byte selector, Ax parameter, out byte[] data)
		{
			data = null;
			if (attribute == 0 && selector == 0)
			{
				List<Ax> all = new List<Ax>();
				for (int id = 1; id <= o.Attributes.Keys.Max(); id++)
					all.Add(Read(o, id, 0, null, out byte[] v) == Success ? Ax.Parse(v) : Ax.Null);
				data = new Ax(2, all).Encode();
				return Success;
			}
			if (!o.Attributes.TryGetValue(attribute, out byte[] stored))
				return ObjectUndefined;
			if (selector != 0 && !(o.ClassId == 7 && attribute == 2 && selector == 1) && !(o.ClassId == 15 && attribute == 2 && selector <= 2))
				return OtherReason;
			if (o.ClassId == 15 && selector != 0 && (parameter.Items == null || parameter.Items.Any(c => selector == 1 ? c.Tag != 0x12 : c.Items == null || c.Items.Count != 2)))
				return TypeUnmatched;
			Ax value;
			switch ((o.ClassId, attribute))
			{
				case (8, 2): value = Ax.Oct(TimeBytes(DateTime.UtcNow + ClockOffset)); break;
				case (7, 2): value = Buffer(o, selector == 1 ? parameter : null); break;
				case (7, 7): value = Ax.U32(Ax.Parse(o.Attributes[2]).Items.Count); break;
				case (64, 5): value = Ax.Oct(SystemTitle); break;
				case (12, 2): value = Ax.Arr(Objects.Where(x => x.ClassId != 15 && x.BaseName != 0)
					.Select(x => Ax.Struct(Ax.I16(x.BaseName), Ax.U16(x.ClassId), Ax.U8(x.Version), Ax.Oct(x.LogicalName)))); break;
				case (15, 2): value = Ax.Arr(Objects.Where(x => x.ClassId != 12 && ObjectSelected(x, selector, parameter)).Select(ObjectListElement)); break;
				default: value = Ax.Parse(stored); break;
			}
			if (value == null)
				return OtherReason;
			data = value.Encode();
			return Success;
		}

		/// <summary>object_list selective access: 1 = class_list (array of long-unsigned), 2 = object_id_list (array of {class_id, logical_name}).</summary>
		static bool ObjectSelected(CosemObject x, byte selector, Ax p)
		{
			if (selector == 1)
				return p.Items.Any(c => c.Num == x.ClassId);
			if (selector == 2)
				return p.Items.Any(c => c[0].Num == x.ClassId && c[1].Raw.AsSpan().SequenceEqual(x.LogicalName));
			return true;
		}

		static Ax ObjectListElement(CosemObject x)
		{
			Ax attributes = Ax.Arr(x.Attributes.Keys.Select(id => Ax.Struct(Ax.I8(id), Ax.Enum(x.Writable.Contains(id) ? 3 : 1),
				x.ClassId == 7 && id == 2 ? Ax.Arr(new[] { Ax.I8(1) }) : x.ClassId == 15 && id == 2 ? Ax.Arr(new[] { Ax.I8(1), Ax.I8(2) }) : Ax.Null)));
			Ax methods = Ax.Arr(Enumerable.Range(1, x.Methods).Select(id => Ax.Struct(Ax.I8(id), Ax.Enum(1))));
			return Ax.Struct(Ax.U16(x.ClassId), Ax.U8(x.Version), Ax.Oct(x.LogicalName), Ax.Struct(attributes, methods));
		}

		/// <summary>The profile buffer, or with a range descriptor {restricting_object, from_value, to_value, selected_values} the rows
		/// whose restricting column lies in [from, to], with the selected columns only (all when the list is empty). Null = bad descriptor.</summary>
		Ax Buffer(CosemObject o, Ax p)
		{
			Ax rows = Ax.Parse(o.Attributes[2]);
			if (p == null)
				return rows;
			try
			{
				List<Ax> columns = Ax.Parse(o.Attributes[3]).Items;
				int column = ColumnIndex(columns, p[0]);
				long from = Key(p[1]), to = Key(p[2]);
				List<int> selected = p[3].Items.Count == 0 ? Enumerable.Range(0, columns.Count).ToList() : p[3].Items.Select(c => ColumnIndex(columns, c)).ToList();
				if (column < 0 || selected.Contains(-1))
					return null;
				return Ax.Arr(rows.Items.Where(r => Key(r[column]) >= from && Key(r[column]) <= to).Select(r => new Ax(2, selected.Select(c => r[c]))));
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is NullReferenceException || e is IndexOutOfRangeException)
			{
				return null;
			}
		}

		static int ColumnIndex(List<Ax> columns, Ax c) => columns.FindIndex(x => x[0].Num == c[0].Num && x[1].Raw.AsSpan().SequenceEqual(c[1].Raw) && x[2].Num == c[2].Num);

		static long Key(Ax v) => v.Tag == 0x19 || (v.Tag == 0x09 && v.Raw.Length == 12) ? FromTimeBytes(v.Raw).Ticks : v.Items == null && v.Tag != 0x09 ? v.Num : throw new FormatException();

		internal byte Write(CosemObject o, int attribute, Ax value)
		{
			if (!o.Attributes.ContainsKey(attribute))
				return ObjectUndefined;
			if (!o.Writable.Contains(attribute))
				return ReadWriteDenied;
			Read(o, attribute, 0, null, out byte[] current);
			if (current[0] != value.Tag)
				return TypeUnmatched;
			if (o.ClassId == 8 && attribute == 2)
			{
				if (value.Raw.Length != 12)
					return TypeUnmatched;
				ClockOffset = FromTimeBytes(value.Raw) - DateTime.UtcNow;
			}
			else
				o.Attributes[attribute] = value.Encode();
			return Success;
		}

		/// <summary>Runs a method; 'after' collects changes that take effect once the reply is protected (new keys).</summary>
		internal byte Invoke(CosemObject o, int method, Ax p, out Ax result, List<Action> after)
		{
			result = null;
			if (method < 1 || method > o.Methods)
				return ObjectUndefined;
			switch ((o.ClassId, method))
			{
				case (70, 1):		// remote_disconnect
				case (70, 2):		// remote_reconnect
					o.Attributes[2] = Ax.Bool(method == 2).Encode();
					o.Attributes[3] = Ax.Enum(method == 2 ? 1 : 0).Encode();
					return Success;
				case (15, 2):		// change_HLS_secret
					if (p.Tag != 0x09)
						return TypeUnmatched;
					HlsSecret = new string(p.Raw.Select(b => (char) b).ToArray());
					return Success;
				case (64, 1):		// security_activate
					if (p.Tag != 0x16)
						return TypeUnmatched;
					if (p.Num < Ax.Parse(o.Attributes[2]).Num)
						return ReadWriteDenied;		// the policy is never lowered
					o.Attributes[2] = p.Encode();
					return Success;
				case (64, 2):		// global_key_transfer: array of {key_id enum, key_wrapped octet-string}
					if (p.Tag != 1 || p.Items.Any(k => k.Items == null || k.Items.Count != 2 || k[0].Tag != 0x16 || k[0].Num > 3 || k[1].Tag != 0x09))
						return TypeUnmatched;
					List<(long id, byte[] key)> keys = p.Items.Select(k => (k[0].Num, DlmsCrypto.Unwrap(MasterKey, k[1].Raw))).ToList();
					if (keys.Any(k => k.key == null))
						return OtherReason;
					after.Add(() =>
					{
						foreach (var k in keys)
							if (k.id == 0) GlobalUnicastKey = k.key;
							else if (k.id == 1) GlobalBroadcastKey = k.key;
							else if (k.id == 2) AuthenticationKey = k.key;
							else MasterKey = k.key;
					});
					return Success;
				case (18, _):
					return ImageTransfer(o, method, p);
			}
			return ObjectUndefined;
		}

		byte ImageTransfer(CosemObject o, int method, Ax p)
		{
			long status = Ax.Parse(o.Attributes[6]).Num;
			long blockSize = Ax.Parse(o.Attributes[2]).Num;
			if (method == 1)		// image_transfer_initiate {image_identifier, image_size}
			{
				if (p.Items == null || p.Items.Count != 2 || p[0].Tag != 0x09 || p[1].Tag != 0x06)
					return TypeUnmatched;
				if (Ax.Parse(o.Attributes[5]).Num == 0)
					return ReadWriteDenied;
				imageId = p[0].Raw;
				imageSize = p[1].Num;
				imageBlocks = new byte[(imageSize + blockSize - 1) / blockSize][];
				status = 1;
			}
			else if (method == 2)	// image_block_transfer {image_block_number, image_block_value}
			{
				if (p.Items == null || p.Items.Count != 2 || p[0].Tag != 0x06 || p[1].Tag != 0x09)
					return TypeUnmatched;
				if (status != 1 || p[0].Num >= imageBlocks.Length)
					return ReadWriteDenied;
				if (p[1].Raw.Length != Math.Min(blockSize, imageSize - p[0].Num * blockSize))	// every block but the last is whole
					return OtherReason;
				imageBlocks[p[0].Num] = p[1].Raw;
			}
			else if (status == 0)
				return ReadWriteDenied;
			else
			{
				bool complete = imageBlocks.All(b => b != null);
				if (method == 3 || status < 3)		// image_verify, or image_activate of an image not yet verified
				{
					if (complete)
						Image = imageBlocks.SelectMany(b => b).Take((int) imageSize).ToArray();
					status = complete ? 3 : 4;
					o.Attributes[7] = Ax.Arr(complete ? new[] { Ax.Struct(Ax.U32(imageSize), Ax.Oct(imageId), Ax.Oct(SHA256.HashData(Image))) } : new Ax[0]).Encode();
				}
				if (method == 4)
				{
					status = status == 3 || status == 6 ? 6 : 7;
					if (status == 6)
						ActiveImage = Image;
				}
			}
			int first = Array.FindIndex(imageBlocks, b => b == null);
			o.Attributes[3] = Ax.BitString(imageBlocks.Select(b => b != null).ToArray()).Encode();
			o.Attributes[4] = Ax.U32(first < 0 ? imageBlocks.Length : first).Encode();
			o.Attributes[6] = Ax.Enum((int) status).Encode();
			return status == 4 || status == 7 ? OtherReason : Success;
		}
	}
}
