using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// Used to handle single entries of DlmsTypeGatewayConfigurationElementArrays,
	/// which consist of two integer-type values, one of them 
	/// being an OctetString
	/// </summary>
	public class DlmsTypeGatewayConfigurationElement : DlmsTypeStructure
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public DlmsTypeGatewayConfigurationElement()
			: this(new DlmsTypeStructure(new DlmsType[2] { new DlmsTypeOctetString(), new DlmsTypeUnsigned() }))
		{
		}

		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		/// <param name="source">DlmsTypeStructure containing two DlmsType items (DlmsTypeOctetString and DLmsTypeUnsigned.</param>
		public DlmsTypeGatewayConfigurationElement(DlmsTypeStructure source)
			: base(source?.ValueAsArray)
		{
			// A null source fails here, because source?.ValueAsArray passed null on to the base
			// constructor.
			if(source.Count != 2)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsGatewayConfigurationElement: Invalid count in items in Source, expecting " + "2" + ".");
            // The order is an octet string and then an unsigned value, matching CreditReference
            // and TokenProportion.
            if (source[0] != null && !(source[0] is DlmsTypeOctetString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsGatewayConfigurationElement: Invalid type in Source.");
            // Null items are accepted, so either property can return null.
            if (source[1] != null && !(source[1] is DlmsTypeUnsigned))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsGatewayConfigurationElement: Invalid type in Source.");
        }

        /// <summary>
        /// The creditReference within this element, representing creditReference[i]
        /// </summary>
        [XmlIgnore]
		public DlmsTypeOctetString CreditReference
		{
			get
			{
				return (DlmsTypeOctetString)values[0];
			}
			set
			{
				values[0] = value;
			}
		}

		/// <summary>
		/// The tokenProportion within this element
		/// </summary>
		[XmlIgnore]
		public DlmsTypeUnsigned TokenProportion
		{
			get
			{
				// The value is the token proportion as an unsigned byte, in the range 0 to 255.
				return (DlmsTypeUnsigned)values[1];
			}
			set
			{
				values[1] = value;
			}
		}
	}
}
