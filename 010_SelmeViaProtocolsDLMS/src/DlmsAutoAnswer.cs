/*
 * Models a DLMS Auto Answer object (class 28) and maps its six specific attributes, ids 2 to 7,
 * for reads, writes, names and short-name addresses. Generic callers work by attribute id:
 * GetAttributeName, GetAttributeValue and SetAttributeValue switch on it and pass any id they do
 * not know to the DlmsObject base. SetAttributeValue normalises decoded values by wrapping plain
 * enums, arrays and structures into each attribute's typed class. GetAttributeVariableName and
 * GetAttributeId convert between ids and offsets from BaseName, and both need BaseName set first.
 */
using System;

namespace SelmeVia.Protocols.DLMS
{
    //
    // Represents the DLMS CLASS Auto Answer.
    //
    public class DlmsAutoAnswer : DlmsObject
    {
        //
        // -- CONSTANTES DE CLASE
        //

        /// <summary>
        /// Obtiene el ID de clase (valor del campo class_id en la instancia)
        /// </summary>
        public const ushort CLASS_ID = 28;

        /// <summary>
        /// Attribute ids 2 to 7. Id 1 is not declared here, so it and any id above 7 reach the base
        /// class through the default branches below. Each id n maps to short-name offset (n - 1) *
        /// 8, which gives 8 for mode and 48 for the allowed callers list.
        /// </summary>
        public const sbyte MODE_ATTR_ID                 = 2;
        public const sbyte LISTENING_WINDOW_ATTR_ID     = 3;
        public const sbyte STATUS_ATTR_ID               = 4;
        public const sbyte NUMBER_OF_CALLS_ATTR_ID      = 5;
        public const sbyte NUMBER_OF_RINGS_ATTR_ID      = 6;
        public const sbyte LIST_OF_ALLOWED_CALLERS_ATTR_ID = 7;

        //
        // -- CONSTRUCTORES
        //

        public DlmsAutoAnswer() : base()
        {
        }

        /// <summary>
        /// This constructor does not supply a BaseName, and the short-name methods below throw
        /// while BaseName is null.
        /// </summary>
        public DlmsAutoAnswer(DlmsTypeOctetString logicalName) : base(logicalName)
        {
        }

        /// <summary>
        /// Supplies both the short-name base and the logical name, so GetAttributeVariableName and
        /// GetAttributeId can compute offsets.
        /// </summary>
        public DlmsAutoAnswer(DlmsTypeLong baseName, DlmsTypeOctetString logicalName) :
                base(baseName, logicalName)
        {
        }

        //
        // -- PROPIEDADES
        //

        public override ushort ClassId
        {
            get
            {
                // Fixed at 28 for every instance, whatever class version is accepted below.
                return CLASS_ID;
            }
        }

        /// <summary>
        /// Each attribute property is null until it is set. SetAttributeValue also sets it back to
        /// null when given null or DlmsTypeNull.
        /// </summary>
        public DlmsTypeAutoAnswerMode Mode { get; set; }
        
        public DlmsTypeWindowElementList ListeningWindows { get; set; }

        public DlmsTypeAutoAnswerStatus Status { get; set; }

        public DlmsTypeUnsigned NumberOfCalls { get; set; }

        public DlmsTypeAutoAnswerNumberOfRings NumberOfRings { get; set; }

        public DlmsTypeAllowedCallerArray ListOfAllowedCallers { get; set; }

        //
        // -- MÉTODOS PÚBLICOS
        //

        public override string DisplayDescription
        {
            get
            {
                // Only mode and status go into the display text. The windows, counters and caller
                // list are left out.
                sbyte[] selectableAttributes = { MODE_ATTR_ID, STATUS_ATTR_ID, };

                return getAttributeDescriptions(selectableAttributes);
            }
        }

        public override bool ClassVersionSupported(byte version)
        {
            // Accepts versions 0, 1 and 2. Any other version, such as 3, returns false.
            return (version == 0) || (version == 1) || (version == 2);
        }

        public override int LastAttributeId
        {
            get
            {
                // Equals the highest id constant above. Adding an attribute means raising this
                // value as well as extending every switch in the class.
                return LIST_OF_ALLOWED_CALLERS_ATTR_ID;
            }
        }

        //
        // Obtiene el nombre del atributo
        //
        public override string GetAttributeName(sbyte attributeId)
        {
            switch (attributeId)
            {
                case MODE_ATTR_ID: return "mode";
                case LISTENING_WINDOW_ATTR_ID: return "listening_window";
                case STATUS_ATTR_ID: return "status";
                case NUMBER_OF_CALLS_ATTR_ID: return "number_of_calls";
                case NUMBER_OF_RINGS_ATTR_ID: return "number_of_rings";
                case LIST_OF_ALLOWED_CALLERS_ATTR_ID: return "list_of_allowed_callers";

                // Ids other than 2 to 7 are passed to the base implementation.
                default: return base.GetAttributeName(attributeId);
            }
        }

        //
        // Obtiene el valor del atributo especificado
        //
        // id: el número de atributo
        //
        // Devuelve:
        //
        // el valor del atributo
        //
        public override DlmsType GetAttributeValue(SByte id)
        {
            switch (id)
            {
                // Returns the stored reference, which is null for an attribute that was never set
                // or was cleared.
                case MODE_ATTR_ID: return Mode;
                case LISTENING_WINDOW_ATTR_ID: return ListeningWindows;
                case STATUS_ATTR_ID: return Status;
                case NUMBER_OF_CALLS_ATTR_ID: return NumberOfCalls;
                case NUMBER_OF_RINGS_ATTR_ID: return NumberOfRings;
                case LIST_OF_ALLOWED_CALLERS_ATTR_ID: return ListOfAllowedCallers;
                default: return base.GetAttributeValue(id);
            }
        }

        //
        // Asigna el valor de atributo especificado
        //
        public override void SetAttributeValue(sbyte id, DlmsType value)
        {
            switch (id)
            {
                case MODE_ATTR_ID:
                    // A null reference and an explicit DlmsTypeNull both clear the attribute. A
                    // decoded null value therefore resets it instead of throwing.
                    if ((value == null) || (value is DlmsTypeNull))
                        this.Mode = null;
                    else
                    {
                        // A value that is already a DlmsTypeAutoAnswerMode is stored as is,
                        // without being rewrapped. Otherwise a plain DlmsTypeEnum is accepted and
                        // its Value is wrapped in a new mode object. Any other type throws
                        // InvalidDataFormat, and the message names that type and the attribute
                        // "mode".
                        DlmsTypeAutoAnswerMode mode = value as DlmsTypeAutoAnswerMode;
                        if (mode != null)
                        {
                            this.Mode = mode;
                        }
                        else
                        {
                            DlmsTypeEnum enumObj = value as DlmsTypeEnum;
                            if (enumObj != null)
                            {
                                this.Mode = new DlmsTypeAutoAnswerMode(enumObj.Value);
                            }
                            else
                                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {GetAttributeName(MODE_ATTR_ID)}.");
                        }
                    }
                    break;
                case LISTENING_WINDOW_ATTR_ID:
                    if ((value == null) || (value is DlmsTypeNull))
                        this.ListeningWindows = null;
                    else
                    {
                        // Listening windows follow the same pattern. A typed list is kept as is,
                        // and a generic DlmsTypeArray is converted through the
                        // DlmsTypeWindowElementList constructor. Any other type throws.
                        DlmsTypeWindowElementList windowElementList = value as DlmsTypeWindowElementList;
                        if (windowElementList != null)
                        {
                            this.ListeningWindows = windowElementList;
                        }
                        else
                        {
                            var array = value as DlmsTypeArray;
                            if (array != null)
                            {
                                this.ListeningWindows = new DlmsTypeWindowElementList(array);
                            }
                            else
                                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {GetAttributeName(LISTENING_WINDOW_ATTR_ID)}.");
                        }
                    }
                    break;
                case STATUS_ATTR_ID:
                    if ((value == null) || (value is DlmsTypeNull))
                        this.Status = null;
                    else
                    {
                        // Status works like mode. A typed status is kept, and a plain enum's Value
                        // is wrapped in a new DlmsTypeAutoAnswerStatus.
                        DlmsTypeAutoAnswerStatus status = value as DlmsTypeAutoAnswerStatus;
                        if (status != null)
                        {
                            this.Status = status;
                        }
                        else
                        {
                            DlmsTypeEnum enumObj = value as DlmsTypeEnum;
                            if (enumObj != null)
                            {
                                this.Status = new DlmsTypeAutoAnswerStatus(enumObj.Value);
                            }
                            else
                                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {GetAttributeName(STATUS_ATTR_ID)}.");
                        }
                    }
                    break;
                case NUMBER_OF_CALLS_ATTR_ID:
                    if ((value == null) || (value is DlmsTypeNull))
                        this.NumberOfCalls = null;
                    else
                    {
                        // Number of calls has no conversion path. Only a DlmsTypeUnsigned is
                        // accepted, so any other numeric type, such as DlmsTypeLong, throws
                        // InvalidDataFormat.
                        DlmsTypeUnsigned unsignedObj = value as DlmsTypeUnsigned;
                        if (unsignedObj != null)
                        {
                            this.NumberOfCalls = unsignedObj;
                        }
                        else
                            throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {GetAttributeName(NUMBER_OF_CALLS_ATTR_ID)}.");
                    }
                    break;
                case NUMBER_OF_RINGS_ATTR_ID:
                    if ((value == null) || (value is DlmsTypeNull))
                        this.NumberOfRings = null;
                    else
                    {
                        DlmsTypeAutoAnswerNumberOfRings number = value as DlmsTypeAutoAnswerNumberOfRings;
                        if (number != null)
                        {
                            this.NumberOfRings = number;
                        }
                        else
                        {
                            // A generic DlmsTypeStructure is accepted for number of rings and
                            // rebuilt through the DlmsTypeAutoAnswerNumberOfRings constructor.
                            var structObj = value as DlmsTypeStructure;
                            if (structObj != null)
                            {
                                this.NumberOfRings = new DlmsTypeAutoAnswerNumberOfRings(structObj);
                            }
                            else
                                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {GetAttributeName(NUMBER_OF_RINGS_ATTR_ID)}.");
                        }
                    }
                    break;
                case LIST_OF_ALLOWED_CALLERS_ATTR_ID:
                    if ((value == null) || (value is DlmsTypeNull))
                        this.ListOfAllowedCallers = null;
                    else
                    {
                        DlmsTypeAllowedCallerArray callersList = value as DlmsTypeAllowedCallerArray;
                        if (callersList != null)
                        {
                            this.ListOfAllowedCallers = callersList;
                        }
                        else
                        {
                            // A generic DlmsTypeArray is converted through the
                            // DlmsTypeAllowedCallerArray constructor. An already typed caller
                            // array keeps its reference.
                            var array = value as DlmsTypeArray;
                            if (array != null)
                            {
                                this.ListOfAllowedCallers = new DlmsTypeAllowedCallerArray(array);
                            }
                            else
                                throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, $"{GetType().Name}.SetAttributeValue: Invalid value type ({value.GetType().Name}) for {GetAttributeName(LIST_OF_ALLOWED_CALLERS_ATTR_ID)}.");
                        }
                    }
                    break;
                default:
                    // Id 1 and any id outside 2 to 7 are passed unchanged to the base
                    // implementation, together with their value.
                    base.SetAttributeValue(id, value);
                    break;
            }
        }

        //
        // Obtiene el nombre de variable para el atributo indicado
        //
        // Parámetros:
        //
        // id: el número de atributo
        //
        // Devuelve:
        //
        // el short_name del atributo (BaseName más el desplazamiento del atributo)
        //
        public override DlmsTypeLong GetAttributeVariableName(sbyte id)
        {
            // A short name is BaseName plus (id - 1) * 8, so no address can be computed without
            // BaseName. This check runs before the switch, so even ids meant for the base throw
            // here when BaseName is null.
            if (this.BaseName == null)
                throw new DlmsException("DlmsAutoAnswer.GetAttributeVariableName: BaseName is null.");

            switch (id)
            {
                // Example: with BaseName 1024, mode is at 1032 and list_of_allowed_callers (line
                // below, +48) is at 1072. Each sum is cast to UInt16 before it is wrapped in a
                // DlmsTypeLong.
                case MODE_ATTR_ID: return new DlmsTypeLong((UInt16)(this.BaseName.Value + 8));
                case LISTENING_WINDOW_ATTR_ID: return new DlmsTypeLong((UInt16)(this.BaseName.Value + 16));
                case STATUS_ATTR_ID: return new DlmsTypeLong((UInt16)(this.BaseName.Value + 24));
                case NUMBER_OF_CALLS_ATTR_ID: return new DlmsTypeLong((UInt16)(this.BaseName.Value + 32));
                case NUMBER_OF_RINGS_ATTR_ID: return new DlmsTypeLong((UInt16)(this.BaseName.Value + 40));
                case LIST_OF_ALLOWED_CALLERS_ATTR_ID: return new DlmsTypeLong((UInt16)(this.BaseName.Value + 48));
                default:
                    return base.GetAttributeVariableName(id);

            }
        }

        // Obtiene el id de atributo para el short_name
        public override sbyte GetAttributeId(ushort shortName)
        {
            // Has the same BaseName precondition as GetAttributeVariableName, whose mapping this
            // method reverses.
            if (this.BaseName == null)
                throw new DlmsException("DlmsAutoAnswer.GetAttributeId: BaseName is null.");

            // Computes the offset from BaseName and casts it to UInt16. Example: with BaseName
            // 1024, short name 1048 gives an offset of 24, which maps to the status id 4.
            DlmsTypeLong relative = new DlmsTypeLong((UInt16)(shortName - this.BaseName.Value));

            // Only the exact offsets 8, 16, 24, 32, 40 and 48 match. An offset between them, such
            // as 12, or a short name outside this object's range, falls to the base
            // implementation.
            switch (relative.Value)
            {
                case 8: return MODE_ATTR_ID;
                case 16: return LISTENING_WINDOW_ATTR_ID;
                case 24: return STATUS_ATTR_ID;
                case 32: return NUMBER_OF_CALLS_ATTR_ID;
                case 40: return NUMBER_OF_RINGS_ATTR_ID;
                case 48: return LIST_OF_ALLOWED_CALLERS_ATTR_ID;
                default:
                    return base.GetAttributeId(shortName);
            }
        }
    }

}
