using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// Implementation of the COSEM <b>IPCP Option</b> Attribute Type.
	/// </summary>
	public class DlmsTypeIpcpOption : DlmsTypeStructure
	{
		/// <summary>
		/// The defined option types.
		/// </summary>
		public enum Type : byte
		{
			///<summary>The 16-bit integer representing the desired IP-Compression-Protocol (RFC 1332).
			///The only valid values for this option are as follows:
			///    0x0000 - No IP compression to be used (default)
			///    0x0003 - Robust Header Compression (ROHC)
			///    0x002d - Van Jacobson Compressed TCP/IP - Deprecated
			///    00x0061 - IP Header Compression</summary>
			IPCompressionProtocol = 2,

			///<summary>The 32-bit unsigned integer representing the preferred IP address 
			///the local end of the link.</summary>
			PreferredLocalIpAddress = 3,

			///<summary>An array of up to ten 32-bit unsigned integers representing a list of
			///preferred peer IP addresses in order of descending preference.</summary>
			PreferredPeerIPAddresses = 20,

			///<summary>A Boolean flag indicating that IPCP remains in the Opened state
			///after successfully negotiating with a peer, provided that the
			///connecting peer also appears in the Pref-Peer-IP list. This
			///option applies only to PPP connections.
			///If the Use-Static-IP-Pool options has also been 
			///configured, and a peer not included on the Pref-Peer-IP list
			///is offered an IP address from the static pool, then IPCP
			///will remain in the Opened state after successfully
			///negotiating with the peer - in which case the null string (“”) is
			///returned by the remote procedure GetIPForRemotePeer. This
			///ensures that the IP address can be released back to the pool
			///when PPP is later terminated. Furthermore, this option forces if
			///the local end of the link to be configured each time the
			///modem is invoked using the GetIPForRemotePeer remote
			///procedure, even if the peer is included in the Pref-Peer-IP list.</summary>
			GrantAccessPrefPeerOnList = 21,

			///<summary>A Boolean flag indicating that peers should be offered
			///addresses from a pool of static IP addresses managed by the
			///connection manager. The pool will consist of the addresses
			///identified in Pref-Peer-IP option (excluding the null string)
			///and all addresses returned to the pool by the
			///ReleaseIPAddressAndNegotiateLCP remote procedure.</summary>
			UseStaticIPPool = 22,
		};

		/// <summary>
		/// The defined IP compression types.
		/// </summary>
		public enum IpCompression : ushort
		{
			/// <summary>
			/// None
			/// </summary>
			None = 0x0000,
			/// <summary>
			/// Robust Header Compression (ROHC)
			/// </summary>
			RobustHeader = 0x0003,
			/// <summary>
			/// Van Jacobson Compressed TCP/IP - Deprecated
			/// </summary>
			VanJacobson = 0x002d,
			/// <summary>
			/// IP Header Compression
			/// </summary>
			IPHeader = 0x0061
		};

		/// <summary>
		/// Constructor.
		/// </summary>
		public DlmsTypeIpcpOption()
			: base()
		{
			// Fixed at three slots: option type, length and data.
			this.values = new DlmsType[3];
		}

		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		/// <param name="source">DlmsTypeStructure containing two or three DlmsTypes, one DlmsTypeUnsigned followed followed by DlmsTypes depending on the value of option type.</param>
		public DlmsTypeIpcpOption(DlmsTypeStructure source)
			: this()
		{
            if (source == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeIpcpOption: Source is null.");

			// The option type is read in order to pick the data type, so it must be present; a
			// null in item 0 makes OptionType null, and the switch below then throws.
			if(source.Count != 3)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeIpcpOption: Invalid count in items in Source, expecting " + 3 + ".");

            if (source[0] != null && !(source[0] is DlmsTypeUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeIpcpOption: Invalid type of OptionType field in Source.");
            this.values[0] = source[0];

            if (source[1] != null && !(source[1] is DlmsTypeUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeIpcpOption: Invalid type of Length field in Source.");
            this.values[1] = source[1];

			// A null data item skips the type check and is stored as null.
			if (source[2] != null)
			{
				bool ok;

				// The allowed data type depends on the option type, for example option 3 requires
				// a DlmsTypeDoubleLongUnsigned.
				switch ((Type)this.OptionType.Value)
                {
					case Type.IPCompressionProtocol:
						ok = source[2] is DlmsTypeLongUnsigned;
						break;

					case Type.PreferredLocalIpAddress:
						ok = source[2] is DlmsTypeDoubleLongUnsigned;
						break;

					case Type.PreferredPeerIPAddresses:
						ok = source[2] is DlmsTypeDoubleLongUnsignedArray;
						break;

					case Type.GrantAccessPrefPeerOnList:
					case Type.UseStaticIPPool:
						ok = source[2] is DlmsTypeBoolean;
						break;

					default:
						// Option types without a name are rejected whenever data is present.
						ok = false;
						break;
				}

				if (!ok)
					throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeIpcpOption: Invalid type of Data field in Source.");
			}
			this.values[2] = source[2];
		}

		/// <summary>
		/// Basic constructor
		/// </summary>
		/// <param name="optionType">IpcpOptionType defining the desired type of this ipc_option.</param>
		/// <param name="data">Object containing type/data interpreted according to OptionType.</param>
		public DlmsTypeIpcpOption(Type optionType, object data)
			: this()
		{
			// Here the length is computed from the option type rather than taken from input.
			OptionType = new DlmsTypeUnsigned((byte)optionType); // Set option type byte
			switch (optionType)
			{
				// Convert.ToUInt16 throws OverflowException for values outside 0 to 65535.
				case Type.IPCompressionProtocol: // IP compression type long unsigned - requires cast from UInt16 - Total structure length 7
					Data = new DlmsTypeLongUnsigned(Convert.ToUInt16(data));
					// For example 7 = 2 (option type) + 2 (length) + 3 (unsigned16 data).
					Length = new DlmsTypeUnsigned(7);

					break;
				case Type.PreferredLocalIpAddress: // Some IP address (suffix used) - double long unsigned - requires cast from UInt32 - Total structure length 9
					Data = new DlmsTypeDoubleLongUnsigned(Convert.ToUInt32(data));
					// For example 9 = 2 + 2 + 5 (unsigned32 data).
					Length = new DlmsTypeUnsigned(9);

					break;
				case Type.PreferredPeerIPAddresses: // IP address array (suffixes used) - double long unsigned array - Requires array.
					// Data must be a uint[]; any other type throws InvalidCastException.
					Data = new DlmsTypeDoubleLongUnsignedArray((UInt32[])data);
					// For example, for 3 addresses the length is 4 + 3 * 5 = 19. The byte cast
					// wraps once there are more than 50 addresses.
					Length = new DlmsTypeUnsigned((byte)(4 + (((uint[])data).Length) * 5)); // 2 + 2 + 5 * count.

					break;
				case Type.GrantAccessPrefPeerOnList:
				case Type.UseStaticIPPool: // Boolean option type - requires base 'bool' type - Total structure length 6
					Data = new DlmsTypeBoolean(Convert.ToBoolean(data));
					// For example 6 = 2 + 2 + 2 (boolean data).
					Length = new DlmsTypeUnsigned(6);

					break;
				default:
					// Only the five named option types can be built this way.
					throw new ArgumentException("DlmsTypeIpcpOption Constructor - Invalid option type value: " + optionType.ToString());
			}
		}

		/// <summary>
		/// An unsigned byte value indicating the option type of the configuration option.
		/// </summary>
		[XmlIgnore]
		public DlmsTypeUnsigned OptionType
		{
			get
			{
				return (DlmsTypeUnsigned)this.values[0];
			}
			set
			{
				this.values[0] = value;
			}
		}

		/// <summary>
		/// An unsigned byte value indicating the number of bytes contained in this Data element of the structure (including escape characters).
		/// </summary>
		[XmlIgnore]
		public DlmsTypeUnsigned Length
		{
			get
			{
				// This is the value held in the structure; no check is made that it agrees with
				// Data.
				return (DlmsTypeUnsigned)this.values[1];
			}
			set
			{
				this.values[1] = value;
			}
		}

		/// <summary>
		/// The actual data element whose type and value is indicated by the OptionType. The length is interpreted according to the Length field.
		/// </summary>
		[XmlIgnore]
		public DlmsType Data
		{
			get
			{
				return this.values[2];
			}
			set
			{
				values[2] = value;
			}
		}

		/// <summary>
		/// Describe the <see cref="OptionType"/> in words.
		/// </summary>
		/// <param name="type"><see cref="OptionType"/> to describe.</param>
		/// <returns><see cref="string"/> with the desciption.</returns>
		public static string GetIpcpOptionTypeDescription(Type type)
		{
			switch (type)
			{
				case Type.IPCompressionProtocol:
					return "IP-Compression-Protocol (IP-Comp-Prot)";

				case Type.PreferredLocalIpAddress:
					return "Preferred-Local-IP-Address (Pref-Local-I)";

				case Type.PreferredPeerIPAddresses:
					return "Preferred-Peer-IP-Addresses (Pref-Peer-IP)";

				case Type.GrantAccessPrefPeerOnList:
					return "Grant-Access-Only-to-Pref-Peer-on-List (GAO)";

				case Type.UseStaticIPPool:
					return "Use-Static-IP-Pool (USIP)";
			}
			// Bytes with no named member come back as their number.
			return type.ToString();
		}

		/// <summary>
		/// Describe the <see cref="IpCompression"/> in words.
		/// </summary>
		/// <param name="type"><see cref="IpCompression"/> to describe.</param>
		/// <returns><see cref="string"/> with the desciption.</returns>
		public static string GetIpCompressionDescription(IpCompression type)
		{
			switch (type)
			{
				case IpCompression.None:
					return "None";

				case IpCompression.RobustHeader:
					return "Robust Header Compression (ROHC)";

				case IpCompression.VanJacobson:
					return "Van Jacobson Compressed TCP/IP";

				case IpCompression.IPHeader:
					return "IP Header Compression";
			}
			// Values with no named member come back as their number.
			return type.ToString();
		}
	}
}
