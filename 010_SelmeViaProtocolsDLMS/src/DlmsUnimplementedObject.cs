/*
 * Carries a DLMS object's class id and version as the caller supplies them. It defines no
 * attributes or methods of its own, so all other behaviour comes from DlmsObject.
 */
namespace SelmeVia.Protocols.DLMS
{
  public class DlmsUnimplementedObject : DlmsObject
  {
    private DlmsTypeLongUnsigned _ObjectClassId;
    private DlmsTypeUnsigned _ObjectVersion;

    #region Construction

    public DlmsUnimplementedObject()
    {
      _ObjectClassId = null;
      _ObjectVersion = null;
    }

    public DlmsUnimplementedObject(DlmsTypeOctetString logicalName, DlmsTypeLongUnsigned classId, DlmsTypeUnsigned version)
      : base(logicalName)
    {
      _ObjectClassId = classId;
      _ObjectVersion = version;
    }

    public DlmsUnimplementedObject(DlmsTypeLong baseName, DlmsTypeOctetString logicalName, DlmsTypeLongUnsigned classId, DlmsTypeUnsigned version)
      : base(baseName, logicalName)
    {
      _ObjectClassId = classId;
      _ObjectVersion = version;
    }

    #endregion

    #region Properties

    public DlmsTypeLongUnsigned ObjectClassId
    {
      get { return _ObjectClassId; }
      set { _ObjectClassId = value; }
    }

    public DlmsTypeUnsigned ObjectVersion
    {
      get { return _ObjectVersion; }
      set { _ObjectVersion = value; }
    }

    public override ushort ClassId
    {
      // Reports 0 when no class id has been set, as after the parameterless constructor.
      get { if (ObjectClassId != null) return ObjectClassId.Value; else return 0; }
    }

    public override string DisplayDescription
    {
      // There are no own attributes to summarize, so the description is empty.
      get { return ""; }
    }

    #endregion
  }
}
