/*
 * Defines the base of a DLMS data-value model. The abstract DlmsType exposes string, number and
 * date accessors, and the number and date ones throw unless a subclass overrides them.
 * DlmsTypeComplex keeps an ordered array of child values, and DlmsTypeSimple adds raw-byte and
 * invariant-string forms for scalar values. GetTypeTag maps concrete classes to numeric type tags.
 * The parse helpers of DlmsTypeComplex fill an already sized values array slot by slot from a
 * source container. DlmsAttributeDescriptor packs class id, instance id and attribute id into a
 * byte buffer, and DlmsDataResult pairs an access result with its data.
 */
using System;

namespace SelmeVia.Protocols.DLMS
{
    // XmlSerializer only handles a derived object stored in a DlmsType-typed field or array if its
    // type is registered here, so any new DlmsType subclass that can appear in serialized data
    // needs its own XmlInclude line or serialization fails for it.
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeStructure))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeCompactArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeBcd))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeBitString))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeBoolean))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeDate))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeDateTime))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeDontCare))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeDoubleLong))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeDoubleLongUnsigned))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeEnum))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeFloat32))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeFloat64))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeFloatingPoint))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeInteger))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeLong))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeLong64))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeLong64Unsigned))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeLongUnsigned))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeNull))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeOctetString))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeTime))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeUnsigned))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeUTF8String))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeVisibleString))]

    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeAccessRightListSN))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeAccessRightLN))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeAccessRightSN))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeAction))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeActionResult))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeAssignment))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeAssignmentList))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeAssociatedPartners))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeAssociationStatus))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeAttributeAccessItem))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeAttributeAccessList))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeAttributeAccessMode))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeConformanceBlock))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeDataAccessResult))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeEmergencyProfile))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeExecutionTimeDate))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeExecutionTimeDateArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeExecutionTimeType))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeLongUnsignedList))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeMethodAccessItem))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeMethodAccessList))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeMethodAccessMode))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeObjectDefinition))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeObjectDefinitionList))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeObjectListElementLN))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeObjectListElementSN))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeObjectListLN))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeObjectListSN))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeScalerUnit))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeScript))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeStructureList))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeUnit))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeValueDefinition))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeQuosElement))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeQuos))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeDayProfile))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeDayProfileAction))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeDayProfileArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeDayProfileActionArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeSeason))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeSeasonArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeWeekProfile))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeWeekProfileArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeObjectDefinitionShort))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeObjectDefinitionShortArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeRegisterActMask))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeRegisterActMaskArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeUnsignedArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeSpecialDayEntryArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeSpecialDayEntry))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeCertificateInfo))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeCertificateInfoArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeKeyTransferData))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeKeyTransferDataArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeUserListEntry))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeUserListEntryArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeContextNameStructure))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeAdjacentCellInfo))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeAdjacentCellInfoArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeMBusWindowElement))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeMBusWindowElementArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeActionSpecification))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeActionSpecificationArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeScriptsArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeScriptStructure))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeAccountModeAndStatus))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeCreditChargeConfigurationElement))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeCreditChargeConfigurationElementArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeCurrency))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeGatewayConfigurationElement))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeGatewayConfigurationElementArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeOctetStringArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeSendDestinationandMethod))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeTransportServiceType))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeMessageType))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeWindowElementList))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeWindowElement))]


    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeInitializationString))]


    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeLTENetworkParameters))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeLTEQualityOfService))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeProtectionMode))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeProtectionStatus))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeAutoConnectMode))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeKeyAgreementData))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeKeyAgreementDataArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeActionArray))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeIpcpOption))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeLcpOption))]
    [System.Xml.Serialization.XmlInclude(typeof(Amx60DlmsOperationLoadControl))]

    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeCertificateEntity))]
    [System.Xml.Serialization.XmlInclude(typeof(DlmsTypeCertificateType))]

    public abstract class DlmsType
    {
        // Both members are abstract, so every concrete value type must give a type name and a
        // display string.
        public abstract String TypeName { get; }
        public abstract String ValueAsString { get; }

        #region Static Helpers
        // Checks run top to bottom and `is` also matches subclasses, so the first matching check
        // wins for any derived type. DlmsTypeDateTime, DlmsTypeDate and DlmsTypeTime all report 9,
        // the same tag as DlmsTypeOctetString. Tags 7, 8, 11 and 14 are never returned.
        public static byte GetTypeTag(DlmsType type)
        {
            if (type is DlmsTypeNull) return 0;
            if (type is DlmsTypeBoolean) return 3;
            if (type is DlmsTypeBitString) return 4;
            if (type is DlmsTypeDoubleLong) return 5;
            if (type is DlmsTypeDoubleLongUnsigned) return 6;
            if (type is DlmsTypeOctetString) return 9;
            if (type is DlmsTypeVisibleString) return 10;
            if (type is DlmsTypeUTF8String) return 12;
            if (type is DlmsTypeBcd) return 13;
            if (type is DlmsTypeInteger) return 15;
            if (type is DlmsTypeLong) return 16;
            if (type is DlmsTypeUnsigned) return 17;
            if (type is DlmsTypeLongUnsigned) return 18;
            if (type is DlmsTypeLong64) return 20;
            if (type is DlmsTypeLong64Unsigned) return 21;
            if (type is DlmsTypeEnum) return 22;
            if (type is DlmsTypeFloat32) return 23;
            if (type is DlmsTypeFloat64) return 24;
            if (type is DlmsTypeDateTime) return 9;
            if (type is DlmsTypeDate) return 9;
            if (type is DlmsTypeTime) return 9;
            if (type is DlmsTypeArray) return 1;
            if (type is DlmsTypeStructure) return 2;
            if (type is DlmsTypeCompactArray) return 19;
            // Reached for a null argument, because `is` is false for null, and for any object
            // matching none of the checks above.
            throw new DlmsException("Unknown Type Tag");
        }
        #endregion

        // Numeric access is opt-in: subclasses that hold numbers override this, and every other
        // type throws InvalidDataFormat naming its runtime class, so callers should test
        // ValueIsNumber first.
        public virtual double ValueAsDouble
        {
            get { throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format("{0}.ValueAsDouble: Cannot convert value to a number.", GetType().Name)); }
        }
        // Defaults to false, so only subclasses that override it can report a maximum value.
        public virtual bool ValueIsMax { get { return false; } }
        public virtual bool ValueIsNumber { get { return false; } }
        // Same opt-in pattern as ValueAsDouble: check ValueIsDateTime before reading this, or
        // non-date types throw.
        public virtual DateTime ValueAsDateTime
        {
            get { throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, String.Format("{0}.ValueAsDateTime: Cannot convert value to a date/time.", GetType().Name)); }
        }
        public virtual bool ValueIsDateTime { get { return false; } }

        // Delegating here makes string formatting and debugger display show the value text rather
        // than the class name.
        public override string ToString()
        {
            return ValueAsString;
        }
    }

    /// <summary>
    /// Base for container values such as arrays and structures; children are stored by position and
    /// may themselves be complex.
    /// </summary>
    public abstract class DlmsTypeComplex : DlmsType
    {
        /// <summary>
        /// Can become null through the ValueAsArray setter; Count tolerates that, but Add and the
        /// indexer then throw NullReferenceException.
        /// </summary>
        protected DlmsType[] values;

        /// <summary>
        /// Starts with an empty array rather than null so that Add and ValueAsString work on a
        /// fresh instance.
        /// </summary>
        public DlmsTypeComplex()
        {
            values = new DlmsType[0];
        }

        /// <summary>
        /// The caller's array is stored by reference, not copied, so later changes to that array
        /// are visible through this object.
        /// </summary>
        public DlmsTypeComplex(DlmsType[] values)
        {
            if (values == null) throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeComplex: Values is null.");
            this.values = values;
        }

        /// <summary>
        /// Joins child strings with ", " and no brackets, so nesting is flattened: a structure
        /// holding 1 and a structure of 2 and 3 prints as "1, 2, 3". A null child prints as
        /// "(null)", and an empty container gives "".
        /// </summary>
        public override string ValueAsString
        {
            get
            {
                String appendix = "";
                if (values != null)
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        if (i > 0) appendix += ", ";
                        if (values[i] != null) appendix += values[i].ValueAsString;
                        else appendix += "(null)";
                    }
                }
                return appendix;
            }
        }


        /// <summary>
        /// Each child is written as its own "Item" element directly under the container, with no
        /// wrapping array element.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Item")]
        public DlmsType[] ValueAsArray
        {
            get
            {
                return values;
            }
            set
            {
                this.values = value;
            }
        }

        /// <summary>
        /// No range check beyond the array's own, so an index outside 0..Count-1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public DlmsType this[int index]
        {
            get
            {
                return this.ValueAsArray[index];
            }
        }

        /// <summary>
        /// Returns 0 for a null array instead of throwing, unlike Add and the indexer.
        /// </summary>
        public int Count
        {
            get
            {
                if (values == null) return 0;
                return values.Length;
            }
        }

        /// <summary>
        /// Grows the array by exactly one slot per call, copying all existing items each time, so
        /// building n items costs O(n²) copies.
        /// </summary>
        public void Add(DlmsType item)
        {
            Array.Resize(ref values, values.Length + 1);
            values[values.Length - 1] = item;
        }

        /// <summary>
        /// Fills values[idx] from source[idx], so values must already hold more than idx slots;
        /// neither array is resized here. A missing or DlmsTypeNull entry is replaced by the
        /// default factory's result, or by a new TDlmsItem when there is no factory or it returns
        /// null. A matching entry is taken over as is, and any other type throws with the calling
        /// type and attribute names in the message.
        /// </summary>
        protected void ParseSourceItem<TDlmsItem>(DlmsTypeComplex source, int idx, string attrName, string callingTypeName, Func<TDlmsItem> defaultValue = null) where TDlmsItem : DlmsTypeSimple, new()
        {
            // NULL -> (new TDlmsItem())
            if (source[idx] == null || source[idx] is DlmsTypeNull)
            {
                // If defaultValue is null the ?. yields null, and the ?? then falls back to new
                // TDlmsItem(), so the slot is never left null here.
                values[idx] = (defaultValue?.Invoke()) ?? new TDlmsItem();
            }
            // Same type.
            else if (source[idx] is TDlmsItem)
            {
                // The same instance is stored in both containers, so changing it later affects the
                // source as well.
                values[idx] = source[idx];
            }
            // Others
            else
            {
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{callingTypeName}: Invalid type {source[idx].GetType().Name} of {attrName} in Source.");
            }
        }

        /// <summary>
        /// Works like ParseSourceItem, but also accepts a plain DlmsTypeStructure and turns it into
        /// TDlmsItem through conStruct. The TDlmsItem check must stay before the DlmsTypeStructure
        /// check: TDlmsItem derives from DlmsTypeStructure, so reversing them would send typed
        /// items back through conStruct.
        /// </summary>
        protected void ParseSourceStructItem<TDlmsItem>(DlmsTypeComplex source, int idx, string attrName, string callingTypeName, Func<DlmsTypeStructure, TDlmsItem> conStruct, Func<TDlmsItem> defaultValue = null) where TDlmsItem : DlmsTypeStructure, new()
        {
            // NULL -> (new TDlmsItem())
            if (source[idx] == null || source[idx] is DlmsTypeNull)
            {
                values[idx] = (defaultValue?.Invoke()) ?? new TDlmsItem();
            }
            // Same type.
            else if (source[idx] is TDlmsItem)
            {
                values[idx] = source[idx];
            }
            else if (source[idx] is DlmsTypeStructure st)
            {
                // Whatever conStruct returns is stored unchecked, including null.
                values[idx] = conStruct(st);
            }
            // Others
            else
            {
                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{callingTypeName}: Invalid type {source[idx].GetType().Name} of {attrName} in Source.");
            }
        }

        /// <summary>
        /// Builds a date-time with every field set to its all-ones pattern (0xFFFF for the first,
        /// 0xFF for the others) and 0x8000 in the short slot, then returns its raw bytes wrapped as
        /// an octet string, not as a DlmsTypeDateTime. The unchecked cast is required because
        /// 0x8000 (32768) does not fit a short as a constant; it becomes -32768.
        /// </summary>
        protected DlmsTypeOctetString createEmptyDateTime()
        {
            var dw = new DlmsTypeDateTime(0xFFFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, unchecked((short)0x8000), 0xFF);
            return new DlmsTypeOctetString(dw.ValueAsRawData);
        }

    }

    

    /// <summary>
    /// Base for scalar values that can be read or written both as raw bytes and as a
    /// culture-independent string.
    /// </summary>
    public abstract class DlmsTypeSimple : DlmsType
    {
        /// <summary>
        /// Marked XmlIgnore, so XmlSerializer writes neither this string form nor the raw-data form
        /// below through these members.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public abstract String ValueAsInvariantString { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public abstract ByteBuffer ValueAsRawData { get; set; }
    }

    #region Helper Classes

    /// <summary>
    /// Holds the three parts that address one attribute; all of them are set once in the
    /// constructor and exposed read-only.
    /// </summary>
    public class DlmsAttributeDescriptor
    {
        private UInt16 _ClassId;     // Class id.
        private DlmsTypeOctetString _InstanceId;   // Instance id.
        private sbyte _AttributeId; // Attribute id.

        /// <summary>
        /// A null instance id is rejected up front because Create and GetSizeInBytes read its raw
        /// data without a null check.
        /// </summary>
        public DlmsAttributeDescriptor(UInt16 classId, DlmsTypeOctetString instanceId, sbyte attributeId)
        {
            if (instanceId == null) throw new DlmsException(DlmsExceptionKind.InvalidRequest, "DlmsAttributeDescriptor: InstanceId is null.");
            this._ClassId = classId;
            this._InstanceId = instanceId;
            this._AttributeId = attributeId;
        }

        public UInt16 ClassId
        { get { return _ClassId; } }

        public DlmsTypeOctetString InstanceId
        { get { return _InstanceId; } }

        public sbyte AttributeId
        { get { return _AttributeId; } }

        /// <summary>
        /// Writes the class id big-endian in two bytes, then the instance id's raw bytes, then the
        /// attribute id's raw encoding as a DlmsTypeInteger. For example, class id 0x0103 gives
        /// 0x01 followed by 0x03.
        /// </summary>
        public ByteBuffer Create()
        {
            var bb = new ByteBuffer();
            // Class id.
            bb.Add((byte)(ClassId >> 8));
            // The cast keeps only the low eight bits, which completes the two-byte class id.
            bb.Add((byte)(ClassId));
            // Instance id.
            bb.Add(InstanceId.ValueAsRawData);
            // Attribute id.
            var dlmsIdx = new DlmsTypeInteger(AttributeId);
            // The attribute id is appended through DlmsTypeInteger's own raw encoding, not as a
            // bare byte.
            bb.Add(dlmsIdx.ValueAsRawData);
            return bb;
        }

        public int GetSizeInBytes()
        {
            // Counts two bytes for the class id, the instance id's raw length and one byte for the
            // attribute id; a six-byte instance id gives 9. It reports the same length as Create
            // only while DlmsTypeInteger's raw data is one byte long.
            return 2 + InstanceId.ValueAsRawData.Count + 1;
        }
    }

    /// <summary>
    /// Pairs a data-access result code with the returned value; both are public fields that callers
    /// overwrite directly.
    /// </summary>
    public class DlmsDataResult
    {
        public DlmsTypeDataAccessResult DataAccessResult;
        public DlmsType Data;
        public DlmsDataResult()
        {
            // Defaults to result code 0 and a DlmsTypeNull value, so a new instance has no null
            // fields until a caller assigns one.
            DataAccessResult = new DlmsTypeDataAccessResult(0);
            Data = new DlmsTypeNull();
        }
    }
    #endregion
}
