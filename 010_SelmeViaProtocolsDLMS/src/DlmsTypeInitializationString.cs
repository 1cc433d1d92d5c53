using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// Used to handle instances of InitializationString, basically a DlmsTypeStructure, which
	/// only holds OctetStrings
	/// </summary>
	public class DlmsTypeInitializationString : DlmsTypeStructure
	{
		/// <summary>
		/// Two layouts are accepted: request and response only, or those two plus
		/// delay_after_response.
		/// </summary>
		private const int NUM_ITEMS_V0 = 2;
		private const int NUM_ITEMS_V1 = 3;

		/// <summary>
		/// Constructor.
		/// </summary>
		public DlmsTypeInitializationString()
			: base()
		{
			// The backing store always has three slots, so DelayAfterResponse can be read even
			// when the source had only two items, in which case it returns null.
			this.values = new DlmsTypeSimple[NUM_ITEMS_V1];
		}

		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		/// <param name="source">DlmsTypeStructure containing two or three DlmsTypes, two of which being an DlmsTypeOctetString and the optional third being and DlmsTypeAxdrLongUnsigned.</param>
		public DlmsTypeInitializationString(DlmsTypeStructure source)
			: this()
		{
			if (source == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeInitializationString: Source is null.");

			// A count other than 2 or 3 is rejected before any item is read.
			if (source.Count != NUM_ITEMS_V0 && source.Count != NUM_ITEMS_V1)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeInitializationString: Invalid count in items in Source, expecting " + NUM_ITEMS_V0 + " or " + NUM_ITEMS_V1 + ".");

            if (source[0] != null && !(source[0] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeInitializationString: Invalid type of request in Source.");
            this.values[0] = source[0];
            if (source[1] != null && !(source[1] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeInitializationString: Invalid type of response in Source.");
			// A null response leaves slot 1 at its default of null, which has the same effect as
			// assigning null.
			if (source[1] is DlmsTypeOctetString)
				this.values[1] = source[1];

			if (source.Count >= NUM_ITEMS_V1)
			{
				if (source[2] != null && !(source[2] is DlmsTypeLongUnsigned))
					throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeInitializationString: Invalid type of delay_after_response in Source.");
				else
					this.values[2] = source[2];
			}
		}

		/// <summary>
		/// Initialization string in ASCII.
		/// </summary>
		public override string ValueAsString
		{
			get
			{
                // When either frame is missing, the generic structure text from the base class is
                // used instead.
                if (Request == null || Response == null)
                    return base.ValueAsString;

				// The delay is optional; when it is null the text ends with an empty delay value.
				return "Request: " + this.Request.ValueAsASCIIString + ", Response: " + this.Response.ValueAsASCIIString + ", Delay after response: " + DelayAfterResponse?.ValueAsString;
			}
		}

		/// <summary>
		/// The request_frame within the InitializationString
		/// </summary>
		[XmlIgnore]
		public DlmsTypeOctetString Request
		{
			get
			{
				return (DlmsTypeOctetString)this.values[0];
			}
			set
			{
				this.values[0] = value;
			}
		}

		/// <summary>
		/// The response_frame within the InitializationString
		/// </summary>
		[XmlIgnore]
		public DlmsTypeOctetString Response
		{
			get
			{
				return (DlmsTypeOctetString)this.values[1];
			}
			set
			{
				this.values[1] = value;
			}
		}

		/// <summary>
		/// The optional delay_after_response within the InitializationString
		/// </summary>
		[XmlIgnore]
		public DlmsTypeLongUnsigned DelayAfterResponse
		{
			get
			{
                return (DlmsTypeLongUnsigned)this.values[2];
			}
			set
			{
				this.values[2] = value;
			}
		}
	}
}
