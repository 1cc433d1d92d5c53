/*
 * Models a DLMS object of class 151 with two structured attributes, LTE network parameters and LTE
 * quality of service, each held in a typed property that may be null. GetAttributeName,
 * GetAttributeValue and SetAttributeValue dispatch on the attribute id and hand any other id to
 * the DlmsObject base. Short-name addressing maps attributes 2 and 3 to offsets 8 and 16 from
 * BaseName and back, so both directions need BaseName to be set.
 */
using System;

namespace SelmeVia.Protocols.DLMS
{
  public class DlmsLteMonitoring : DlmsObject
  {
    /// <summary>
    /// Class Id 151.
    /// </summary>
    public const ushort CLASS_ID = 151;

    /// <summary>
    /// Attribute Id 2.
    /// </summary>
    public const SByte LTE_NETWORK_PARAMETERS_ATTR_ID = 2;

    /// <summary>
    /// Attribute Id 3.
    /// </summary>
    public const SByte LTE_QUALITY_OF_SERVICE_ATTR_ID = 3;

    public override UInt16 ClassId => CLASS_ID;

    /// <summary>
    /// Every constructor leaves both attributes null, and GetAttributeValue returns null for them
    /// until SetAttributeValue or a property setter fills them.
    /// </summary>
    public DlmsLteMonitoring()
    {
      NetworkParameters = null;
      QualityOfService = null;
    }

    public DlmsLteMonitoring(DlmsTypeOctetString logicalName) : base(logicalName)
    {
      NetworkParameters = null;
      QualityOfService = null;
    }

    public DlmsLteMonitoring(DlmsTypeLong baseName, DlmsTypeOctetString logicalName) : base(baseName, logicalName)
    {
      NetworkParameters = null;
      QualityOfService = null;
    }

    public DlmsTypeLTENetworkParameters NetworkParameters { get; set; }
    public DlmsTypeLTEQualityOfService QualityOfService { get; set; }

    public override bool ClassVersionSupported(Byte version)
    {
      return version == 1;
    }

    public override int LastAttributeId
    {
      get
      {
        // Attribute 3 is the highest id this class handles itself.
        return LTE_QUALITY_OF_SERVICE_ATTR_ID;
      }
    }

    public override String GetAttributeName(SByte attributeId)
    {
      switch (attributeId)
      {
        case LTE_NETWORK_PARAMETERS_ATTR_ID:
          return "LTE_network_parameters";
        case LTE_QUALITY_OF_SERVICE_ATTR_ID:
          return "LTE_quality_of_service";
        default:
          return base.GetAttributeName(attributeId);
      }
    }

    public override DlmsType GetAttributeValue(SByte id)
    {
      switch (id)
      {
        case LTE_NETWORK_PARAMETERS_ATTR_ID:
          return NetworkParameters;
        case LTE_QUALITY_OF_SERVICE_ATTR_ID:
          return QualityOfService;
        default:
          return base.GetAttributeValue(id);
      }
    }

    public override void SetAttributeValue(SByte id, DlmsType value)
    {
      switch (id)
      {
        /// LTE_network_parameters
        case LTE_NETWORK_PARAMETERS_ATTR_ID:
          // A null reference and a DlmsTypeNull both clear the attribute. An already typed value
          // is stored as is, a generic DlmsTypeStructure is wrapped by the typed constructor, and
          // any other type throws InvalidDataFormat naming the received type.
          if (value is null || value is DlmsTypeNull)
            NetworkParameters = null;
          else if (value is DlmsTypeLTENetworkParameters param1)
            NetworkParameters = param1;
          else if (value is DlmsTypeStructure param2)
            NetworkParameters = new DlmsTypeLTENetworkParameters(param2);
          else
            throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", this.GetType().Name, value.GetType().Name, this.GetAttributeName(LTE_NETWORK_PARAMETERS_ATTR_ID)));
          break;

        /// LTE_quality_of_service
        case LTE_QUALITY_OF_SERVICE_ATTR_ID:
          // Same rules as the network parameters branch, using the quality of service type.
          if (value is null || value is DlmsTypeNull)
            QualityOfService = null;
          else if (value is DlmsTypeLTEQualityOfService param1)
            QualityOfService = param1;
          else if (value is DlmsTypeStructure param2)
            QualityOfService = new DlmsTypeLTEQualityOfService(param2);
          else
            throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", this.GetType().Name, value.GetType().Name, this.GetAttributeName(LTE_QUALITY_OF_SERVICE_ATTR_ID)));
          break;

        default:
          base.SetAttributeValue(id, value);
          break;
      }
    }

    public override DlmsTypeLong GetAttributeVariableName(SByte id)
    {
      // Short names are offsets from BaseName, so none can be computed without it.
      if (this.BaseName is null)
        throw new DlmsException(String.Format("DlmsLteMonitoring.GetAttributeVariableName: BaseName is null."));

      switch (id)
      {
        case LTE_NETWORK_PARAMETERS_ATTR_ID:
          // Attribute n sits at BaseName + 8 * (n - 1): with BaseName 4096, attribute 2 is at 4104
          // and attribute 3 at 4112.
          return new DlmsTypeLong((UInt16)(this.BaseName.Value + 8));
        case LTE_QUALITY_OF_SERVICE_ATTR_ID:
          return new DlmsTypeLong((UInt16)(this.BaseName.Value + 16));
        default:
          return base.GetAttributeVariableName(id);
      }
    }

    public override SByte GetAttributeId(UInt16 shortName)
    {
      if (this.BaseName is null)
        throw new DlmsException(String.Format("DlmsLteMonitoring.GetAttributeId: BaseName is null."));

      // The difference is cast to UInt16. With BaseName 4096, shortName 4112 gives 16 and so
      // attribute 3, while a shortName below BaseName gives a large value that matches neither
      // case here.
      var idx = new DlmsTypeLong((UInt16)(shortName - this.BaseName.Value));

      switch (idx.Value)
      {
        case 8:
          return LTE_NETWORK_PARAMETERS_ATTR_ID;
        case 16:
          return LTE_QUALITY_OF_SERVICE_ATTR_ID;
      }

      // Any offset other than 8 or 16, including 0, is resolved by the base class.
      return base.GetAttributeId(shortName);
    }
  }
}
