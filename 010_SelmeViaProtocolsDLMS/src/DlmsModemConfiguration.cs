/*
 * Models a DLMS modem configuration object of class 27, accepting class versions 0 and 1. It holds
 * a communication speed enum, an array of initialization strings and an array of modem profile
 * octet strings. Attribute reads and writes dispatch on the id to these typed properties and pass
 * unknown ids to the DlmsObject base. Writes take either the specific typed value or, for the two
 * arrays, a generic DlmsTypeArray that is wrapped into the typed array. Short-name addressing
 * places attributes 2 to 4 at offsets 8, 16 and 24 from BaseName, so it needs BaseName to be set.
 */
using System;

namespace SelmeVia.Protocols.DLMS
{
  public class DlmsModemConfiguration : DlmsObject
  {
    /// <summary>
    /// Class Id 27.
    /// </summary>
    public const ushort CLASS_ID = 27;

    /// <summary>
    /// Attribute Id 2.
    /// </summary>
    public const SByte COMM_SPEED_ATTR_ID = 2;

    /// <summary>
    /// Attribute Id 3.
    /// </summary>
    public const SByte INITIALIZATION_STRING_ATTR_ID = 3;

    /// <summary>
    /// Attribute Id 4.
    /// </summary>
    public const SByte MODEM_PROFILE_ATTR_ID = 4;

    public override UInt16 ClassId => CLASS_ID;

    /// <summary>
    /// Every constructor leaves all three attributes null until SetAttributeValue or a property
    /// setter fills them.
    /// </summary>
    public DlmsModemConfiguration()
    {
      CommSpeed = null;
      InitializationString = null;
      ModemProfile = null;
    }

    public DlmsModemConfiguration(DlmsTypeOctetString logicalName) : base(logicalName)
    {
      CommSpeed = null;
      InitializationString = null;
      ModemProfile = null;
    }

    public DlmsModemConfiguration(DlmsTypeLong baseName, DlmsTypeOctetString logicalName) : base(baseName, logicalName)
    {
      CommSpeed = null;
      InitializationString = null;
      ModemProfile = null;
    }

    public DlmsTypeEnum CommSpeed { get; set; }
    public DlmsTypeInitializationStringArray InitializationString { get; set; }
    public DlmsTypeOctetStringArray ModemProfile { get; set; }

    public override String DisplayDescription
    {
      get
      {
        // Only the comm_speed id is passed to getAttributeDescriptions; neither array attribute is
        // listed.
        return getAttributeDescriptions(new SByte[] {
          COMM_SPEED_ATTR_ID});
      }
    }

    public override bool ClassVersionSupported(Byte version)
    {
      return version == 0 || version == 1;
    }

    public override int LastAttributeId
    {
      get
      {
        // Attribute 4 is the highest id this class handles; ids 2 to 4 are the ones it adds.
        return MODEM_PROFILE_ATTR_ID;
      }
    }

    public override String GetAttributeName(SByte attributeId)
    {
      switch (attributeId)
      {
        case COMM_SPEED_ATTR_ID:
          return "comm_speed";
        case INITIALIZATION_STRING_ATTR_ID:
          return "initialization_string";
        case MODEM_PROFILE_ATTR_ID:
          return "modem_profile";
        default:
          return base.GetAttributeName(attributeId);
      }
    }

    public override DlmsType GetAttributeValue(SByte id)
    {
      switch (id)
      {
        case COMM_SPEED_ATTR_ID:
          return CommSpeed;
        case INITIALIZATION_STRING_ATTR_ID:
          return InitializationString;
        case MODEM_PROFILE_ATTR_ID:
          return ModemProfile;
        default:
          return base.GetAttributeValue(id);
      }
    }

    public override void SetAttributeValue(SByte id, DlmsType value)
    {
      switch (id)
      {
        /// comm_speed
        case COMM_SPEED_ATTR_ID:
          // Only a null reference clears comm_speed, and a DlmsTypeEnum is stored as is. This
          // branch has no DlmsTypeNull test and no conversion step, so every other type throws
          // InvalidDataFormat.
          if (value is null)
            CommSpeed = null;
          else if (value is DlmsTypeEnum param1)
            CommSpeed = param1;
          else
            throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", this.GetType().Name, value.GetType().Name, this.GetAttributeName(COMM_SPEED_ATTR_ID)));
          break;

        /// initialization_string
        case INITIALIZATION_STRING_ATTR_ID:
          // A generic DlmsTypeArray is wrapped by the DlmsTypeInitializationStringArray
          // constructor, while an already typed array is kept by reference.
          if (value is null)
            InitializationString = null;
          else if (value is DlmsTypeInitializationStringArray param1)
            InitializationString = param1;
          else if (value is DlmsTypeArray param2)
            InitializationString = new DlmsTypeInitializationStringArray(param2);
          else
            throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", this.GetType().Name, value.GetType().Name, this.GetAttributeName(INITIALIZATION_STRING_ATTR_ID)));
          break;

        /// modem_profile
        case MODEM_PROFILE_ATTR_ID:
          // Same pattern for modem_profile: a typed DlmsTypeOctetStringArray is stored directly, a
          // generic DlmsTypeArray is wrapped, and anything else throws.
          if (value is null)
            ModemProfile = null;
          else if (value is DlmsTypeOctetStringArray param1)
            ModemProfile = param1;
          else if (value is DlmsTypeArray param2)
            ModemProfile = new DlmsTypeOctetStringArray(param2);
          else
            throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format("{0}.SetAttributeValue: Invalid value type ({1}) for {2}.", this.GetType().Name, value.GetType().Name, this.GetAttributeName(MODEM_PROFILE_ATTR_ID)));
          break;

        default:
          base.SetAttributeValue(id, value);
          break;
      }
    }

    public override DlmsTypeLong GetAttributeVariableName(SByte id)
    {
      // Short names are offsets from BaseName, so no address exists without it.
      if (this.BaseName is null)
        throw new DlmsException(String.Format("DlmsModemConfiguration.GetAttributeVariableName: BaseName is null."));

      switch (id)
      {
        case COMM_SPEED_ATTR_ID:
          // Offsets grow by 8 per attribute. With BaseName 4096, comm_speed is at 4104,
          // initialization_string at 4112 and modem_profile at 4120.
          return new DlmsTypeLong((UInt16)(this.BaseName.Value + 8));
        case INITIALIZATION_STRING_ATTR_ID:
          return new DlmsTypeLong((UInt16)(this.BaseName.Value + 16));
        case MODEM_PROFILE_ATTR_ID:
          return new DlmsTypeLong((UInt16)(this.BaseName.Value + 24));
        default:
          return base.GetAttributeVariableName(id);
      }
    }

    public override SByte GetAttributeId(UInt16 shortName)
    {
      if (this.BaseName is null)
        throw new DlmsException(String.Format("DlmsModemConfiguration.GetAttributeId: BaseName is null."));

      // This inverts GetAttributeVariableName. With BaseName 4096, shortName 4120 gives 24 and so
      // modem_profile. Because of the UInt16 cast, a shortName below BaseName gives a large offset
      // that matches no case.
      var idx = new DlmsTypeLong((UInt16)(shortName - this.BaseName.Value));

      switch (idx.Value)
      {
        case 8:
          return COMM_SPEED_ATTR_ID;
        case 16:
          return INITIALIZATION_STRING_ATTR_ID;
        case 24:
          return MODEM_PROFILE_ATTR_ID;
      }

      // Any offset other than 8, 16 or 24 is resolved by the base class.
      return base.GetAttributeId(shortName);
    }
  }
}
