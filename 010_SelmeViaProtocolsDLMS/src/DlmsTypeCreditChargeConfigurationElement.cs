using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// Use this class to handle single CreditChargeConfigurationElement entries 
	/// of a DlmsTypeCreditChargeConfigurationElementArray
	/// </summary>
	public class DlmsTypeCreditChargeConfigurationElement : DlmsTypeStructure
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public DlmsTypeCreditChargeConfigurationElement()
			: this(new DlmsTypeStructure(new DlmsType[3] { new DlmsTypeOctetString(), new DlmsTypeOctetString(), new DlmsTypeBitString() }))
		{
		}

		/// <summary>
		/// Constructor with parameters.
		/// </summary>
		/// <param name="source">DlmsTypeStructure containing 3 DlmsTypes, two of which being an DlmsTypeOctetString and the third being and DlmsTypeBitString.</param>
		public DlmsTypeCreditChargeConfigurationElement(DlmsTypeStructure source)
			: base(source?.ValueAsArray)
		{
			// A null source fails here rather than in the base call, because source?.ValueAsArray
			// passes null on to the base constructor.
			if (source.Count != 3)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsCreditChargeConfigurationElement: Invalid count in items in Source, expecting " + "3" + ".");
            // Null items are accepted, so the typed properties below can return null for an
            // element that is missing.
            if (source[0] != null && !(source[0] is DlmsTypeOctetString))
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsCreditChargeConfigurationElement: Invalid type in Source.");
            if (source[1] != null && !(source[1] is DlmsTypeOctetString))
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsCreditChargeConfigurationElement: Invalid type in Source.");
            // Item 2 has to be a bit string, while items 0 and 1 are octet strings; the order
            // matches the properties CreditReference, ChargeReference and CollectionConfiguration.
            if (source[2] != null && !(source[2] is DlmsTypeBitString))
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsCreditChargeConfigurationElement: Invalid type in Source.");
        }

        /// <summary>
        /// The credit_reference member of the object, representing credit_reference[j]
        /// </summary>
        [XmlIgnore]
		public DlmsTypeOctetString CreditReference
		{
			get
			{
				// The cast works because the constructor checked the item type; a null item comes
				// back as null.
				return (DlmsTypeOctetString)this.values[0];
			}
			set
			{
				this.values[0] = (DlmsType)value;
			}
		}

		/// <summary>
		/// The charge_reference member of the object, representing charge_reference[k]
		/// </summary>
		[XmlIgnore]
		public DlmsTypeOctetString ChargeReference
		{
			get
			{
				return (DlmsTypeOctetString)this.values[1];
			}
			set
			{
				this.values[1] = (DlmsType)value;
			}
		}

        /// <summary>
        /// The collection_configuration member of the object, representing collection_configuration[l]
        /// </summary>
        [XmlIgnore]
        public DlmsTypeBitString CollectionConfiguration
        {
            get
            {
                return (DlmsTypeBitString)this.values[2];
            }
            set
            {
                this.values[2] = (DlmsType)value;
            }
        }
    }
}
