namespace SelmeVia.Protocols.DLMS
{
    using SelmeVia.Communication;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Security;
    using System.Resources;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Implementation of DLMS protocol client.
    /// </summary>
    public class DlmsProtocol : Protocol
    {
        public const uint PUBLIC_CLIENT_SAP_ADDRESS = 16;
        public const uint READING_CLIENT_SAP_ADDRESS = 2;
        public const uint MANAGEMENT_LOGICAL_DEVICE_SAP_ADDRESS = 1;
        public const uint MANAGEMENT_LOGICAL_DEVICE_UPPER_HDLC_ADDRESS = 1;

        /// <summary>
        /// Maximum PDU size proposed in every AARQ, here 0xFFFF = 65535 bytes. The device's AARE
        /// may answer with a smaller value, and that value then replaces it in the parameters
        /// CreateAssociation keeps. Callers can lower it before associating.
        /// </summary>
        public ushort InitialMaxPduSize = 0xFFFF;

        /// <summary>
        /// Logical name of the association object on which CreateAssociation calls
        /// reply_to_hls_authentication. It is turned into octets with
        /// DlmsTypeOctetString.ParseValueObis each time it is used.
        /// </summary>
        public const string CURRENT_ASSOCIATION_OBIS_CODE = "0.0.40.0.0.255";
        /// <summary>
        /// Number of associations created by CreateAssociation minus those released by
        /// ReleaseApplicationAssociation. While it is zero, release and every LN and SN read, write
        /// and action path throw ARGUMENT_ERROR. It is raised before the HLS step of
        /// CreateAssociation so that the reply_to_hls_authentication call passes that check.
        /// </summary>
        private int associationCounter;
        /// <summary>
        /// Referencing mode of the last association. The public services branch on it to choose the
        /// short-name or logical-name path, and the private paths throw if it does not match their
        /// kind. Before any association it holds the enum's default value.
        /// </summary>
        private DlmsReferencingType currentReferencing;
        /// <summary>
        /// Set from the last association's context. While it is true, doDlmsCommunication protects
        /// each outgoing frame and extracts each reply through dataSecurity. A second broadcast
        /// association must keep the same setting as the one already open.
        /// </summary>
        private bool useCiphering;
        /// <summary>
        /// Holds the security settings, the running frame counter, frame protection and extraction,
        /// and the HLS parameter and meter check that CreateAssociation uses.
        /// </summary>
        private DlmsDataSecurity dataSecurity;

        /// <summary>
        /// Starts with no association and fresh security state. NegotiatedParameters stays null
        /// until the first CreateAssociation completes.
        /// </summary>
        public DlmsProtocol()
        {
            associationCounter = 0;
            dataSecurity = new DlmsDataSecurity();
        }

        /// <summary>
        /// Returns dataSecurity's settings object itself, not a copy, so changes made through it
        /// are seen by the next exchange. doDlmsCommunication also writes the advanced frame
        /// counter back into it.
        /// </summary>
        public DlmsDataSecuritySettings SecuritySettings
        {
            get
            {
                return dataSecurity.Settings;
            }
        }

        /// <summary>
        /// Parameters used to size and check requests. The first association sets them, and
        /// afterwards only an association that negotiates a smaller MaxPduSize replaces them. Its
        /// conformance block decides which services the private paths allow. It is null before the
        /// first association, and doDlmsCommunication skips its size checks in that case.
        /// </summary>
        public DlmsParameters NegotiatedParameters { get; private set; }

        /// <summary>
        /// Optional. When it is set and Com is a SecondLayerCommunicator, doDlmsCommunication
        /// registers the inner communicator with it for the length of each exchange. It unregisters
        /// it afterwards, also when the exchange fails.
        /// </summary>
        public Listener ProtocolListener { get; set; }

        /// <summary>
        /// Builds an AARQ, sends it, parses the AARE and records the association. Steps in order:
        /// check that a broadcast association matches the open one, propose the default conformance
        /// and InitialMaxPduSize, seed the frame counter, exchange AARQ and AARE, adopt the
        /// device's parameters, optionally check the meter certificate, check broadcast
        /// compatibility, update the session state, and for HLS and above run
        /// reply_to_hls_authentication. A mismatch raises DlmsException before the state changes;
        /// only a failure during HLS comes after the state was updated.
        /// </summary>
        public void CreateAssociation(DlmsApplicationNameContextId appContextId, CancellationToken cancellationToken, bool broadcast = false)
        {
            if (appContextId.UseCiphering)
            {
                this.showStatus(String.Format(DlmsProtocol.rsCreatingAssociationWithCiphering,
                    appContextId.Referencing,
                    SecuritySettings.DataAccessSecurityLevel,
                    SecuritySettings.SecuritySuiteId,
                    SecuritySettings.CipheringType));
            }
            else
            {
                this.showStatus(String.Format(DlmsProtocol.rsCreatingAssociation, appContextId.Referencing, SecuritySettings.DataAccessSecurityLevel));
            }

            this.Com.DeviceName = DlmsProtocol.rsDLMSDevice;

            // Only a second or later broadcast association is constrained. Its referencing and
            // ciphering must equal those of the open association, since all requests share
            // currentReferencing and useCiphering. For example, asking for SN while an LN
            // association is open throws ARGUMENT_ERROR with the must-be-LN text.
            if (broadcast && associationCounter > 0)
            {
                if (appContextId.Referencing != currentReferencing)
                {
                    throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR,
                        currentReferencing == DlmsReferencingType.LOGICAL_NAME ? DlmsProtocol.rsAssociationMustBeLN : DlmsProtocol.rsAssociationMustBeSN);
                }

                if (appContextId.UseCiphering != useCiphering)
                {
                    throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR,
                        useCiphering ? DlmsProtocol.rsAssociationMustBeWithCiphering : DlmsProtocol.rsAssociationMustBeWithoutCiphering);
                }
            }

            // The proposal uses the default conformance block for the requested referencing. The
            // device's answer decides the block that is actually kept.
            DlmsTypeConformanceBlock conformanceBlock = appContextId.Referencing == DlmsReferencingType.LOGICAL_NAME ?
                DlmsTypeConformanceBlock.CreateDefaultLNConformanceBlock() : DlmsTypeConformanceBlock.CreateDefaultSNConformanceBlock();
            // The third argument is the DLMS version. A reply that carries any other version is
            // rejected below.
            DlmsParameters parameters = new DlmsParameters(conformanceBlock, InitialMaxPduSize, 6);
            // Seeds the running counter from the configured value before the first frame.
            // doDlmsCommunication then increments it before each exchange and writes it back to
            // the settings.
            dataSecurity.FrameCounter.CounterVaule = dataSecurity.Settings.FrameCounterValue;
            ByteBuffer data = DlmsFrame.CreateAARQ(SecuritySettings, parameters, appContextId);
            // After the call the same buffer holds the device's reply, which Parse_AARE reads from
            // index 0.
            this.doDlmsCommunication(ref data, false, cancellationToken);
            DlmsParameters receivedParameters;
            int index = 0;
            String errorStatus;
            ByteBuffer sstoc1, sstoc3;
            // Parse_AARE fills in the device's parameters, an error status and two security
            // buffers; sstoc3 is the one passed below as the meter certificate. receivedParameters
            // can be null, and then the proposal is kept as it is.
            DlmsFrame.Parse_AARE(data, ref index, appContextId, dataSecurity, out receivedParameters, out sstoc1, out errorStatus, out sstoc3);
            if (receivedParameters != null)
            {
                if (receivedParameters.DlmsVersion != parameters.DlmsVersion)
                {
                    throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, String.Format(DlmsProtocol.rsDlmsVersionMismatch, parameters.DlmsVersion, receivedParameters.DlmsVersion));
                }

                // The device's conformance block and MaxPduSize replace the proposal. For example,
                // proposing 65535 and receiving 1024 leaves MaxPduSize at 1024 for this
                // association.
                parameters = new DlmsParameters(receivedParameters.ConformanceBlock, receivedParameters.MaxPduSize, receivedParameters.DlmsVersion);
            }

            // The certificate is checked only when the AARE carried one and a signing CA with at
            // least one byte is configured. Otherwise this step is skipped.
            if (sstoc3 != null)
            {
                if (SecuritySettings.MeterSigningCa != null && SecuritySettings.MeterSigningCa.Count > 0)
                {
                    checkMeterCertificate(sstoc3, SecuritySettings.MeterSigningCa);
                }
            }

            String message;
            // A later broadcast association must yield parameters that AcceptableForBroadcast
            // accepts against those already negotiated. The message it returns is put into the
            // thrown error.
            if (broadcast && associationCounter > 0)
            {
                if (!parameters.AcceptableForBroadcast(NegotiatedParameters, out message))
                {
                    throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, String.Format(DlmsProtocol.rsDlmsParametersError, message));
                }
            }

            // The state is updated before the HLS step because that step needs it. The
            // reply_to_hls_authentication call goes through invokeMethodsLN, which throws unless
            // associationCounter is non-zero and currentReferencing is LOGICAL_NAME.
            ++associationCounter;
            currentReferencing = appContextId.Referencing;
            useCiphering = appContextId.UseCiphering;
            // Keeps the smallest MaxPduSize seen. If the first association gets 1024 and a second
            // gets 512, the second's parameters are kept; a third at 2048 then leaves the 512 ones
            // in place.
            if (NegotiatedParameters == null)
            {
                NegotiatedParameters = parameters;
            }
            else if (parameters.MaxPduSize < NegotiatedParameters.MaxPduSize)
            {
                NegotiatedParameters = parameters;
            }

            // For HLS and above, the client calls reply_to_hls_authentication on the current
            // association object, passing the value dataSecurity produces. It may then check the
            // meter's answer.
            if (SecuritySettings.DataAccessSecurityLevel >= DlmsSecurityType.HighLevelSecurity)
            {
                // Broadcast is written only here. The request builders pass
                // !SecuritySettings.Broadcast to DlmsInvokeIdAndPriority.Create and to the set and
                // action block builders, so the flag stays in effect for later requests of this
                // session.
                SecuritySettings.Broadcast = broadcast;
                DlmsMethodInfo mi = new DlmsMethodInfo(DlmsAssociationLN.METHOD_REPLY_TO_HLS_AUTHENTICATION, "reply_to_hls_authentication", new DlmsTypeOctetString(dataSecurity.GetHlsMethodParameter()));
                DlmsAssociationLN association = new DlmsAssociationLN(new DlmsTypeOctetString(DlmsTypeOctetString.ParseValueObis(CURRENT_ASSOCIATION_OBIS_CODE)));
                DlmsActionResponse result = null;
                try
                {
                    this.InvokeMethod(association, mi, out result, cancellationToken, broadcast);
                }
                catch (DlmsException e)
                {
                    // A DATA_ACCESS_ERROR becomes NOT_AUTHENTIZED unless a result came back with
                    // value 0, in which case the original error is raised again. Other errors are
                    // raised when the meter must be authenticated. When it need not be, only a
                    // COMMUNICATION_FAULT is swallowed, which lets the association complete
                    // without the meter's answer. InvokeMethod sets result in a finally block, so
                    // result can be non-null here.
                    if (e.Kind == DlmsExceptionKind.DATA_ACCESS_ERROR)
                    {
                        if (result == null || result.ActionResult.Value != 0)
                        {
                            throw new DlmsException(DlmsExceptionKind.NOT_AUTHENTIZED, "Device rejected sended HLS parameters.");
                        }
                        else
                        {
                            throw;
                        }
                    }
                    else if (SecuritySettings.AuthentizeMeterinHls)
                    {
                        throw;
                    }
                    else if (e.Kind != DlmsExceptionKind.COMMUNICATION_FAULT)
                    {
                        throw;
                    }
                }

                // With AuthentizeMeterinHls set, this point is reached only if the invoke did not
                // throw, because every DlmsException is raised again above in that case. The
                // reply's data must be an octet string, and its raw bytes are handed to
                // dataSecurity.AuthentizeHls; anything else raises NOT_AUTHENTIZED.
                if (SecuritySettings.AuthentizeMeterinHls)
                {
                    index = 0;
                    DlmsTypeOctetString octets = result.DataResult.Data as DlmsTypeOctetString;
                    if (octets == null)
                    {
                        throw new DlmsException(DlmsExceptionKind.NOT_AUTHENTIZED, "Device was not successfully authentized.");
                    }
                    dataSecurity.AuthentizeHls(octets.ValueAsRawData);
                }
            }


            this.showStatus(String.Format(DlmsProtocol.rsAssociationSuccessfull, parameters.MaxPduSize));
        }

        /// <summary>
        /// Convenience overload that builds the application context id from the referencing mode
        /// and the ciphering flag.
        /// </summary>
        public void CreateAssociation(DlmsReferencingType referencing, bool ciphering, CancellationToken cancellationToken, bool broadcast = false)
        {
            this.CreateAssociation(new DlmsApplicationNameContextId(referencing, ciphering), cancellationToken, broadcast);
        }

        /// <summary>
        /// Sends an AARLRQ built from NegotiatedParameters and SecuritySettings, then parses the
        /// AARLRE. The association count goes down whenever the exchange and the parse succeed.
        /// This happens even if the reply carried a value, which is then only reported in the
        /// status.
        /// </summary>
        public void ReleaseApplicationAssociation(CancellationToken cancelToken)
        {
            this.showStatus(DlmsProtocol.rsReleasingDlmsAppAssociation);

            // Release needs at least one created association; with none, nothing is sent.
            if (associationCounter == 0)
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsNoAssociationCreated);
            }

            ByteBuffer data = DlmsFrame.CreateAARLRQ(NegotiatedParameters, SecuritySettings);
            this.doDlmsCommunication(ref data, false, cancelToken);
            int? retVal;
            DlmsFrame.Parse_AARLRE(data, out retVal);
            --associationCounter;

            this.showStatus(DlmsProtocol.rsCommandSuccessfull);
            if (retVal != null)
            {
                this.showStatus(DlmsProtocol.rsReleasingDlmsAppAssociationNotSuccessful + ". " + DlmsProtocol.rsReturnedValue + ": " + retVal);
            }
        }

        /// <summary>
        /// Reads several attributes of one object in one service call. The chosen SN or LN path
        /// checks the association, its referencing and the negotiated conformance, then fills the
        /// values into obj. With ignoreDataResultErrors set, a failed attribute is set to null and
        /// only reported instead of raising.
        /// </summary>
        public void ReadAttributes(DlmsObject obj, DlmsAttributeInfo[] attributeInfo, DlmsDataParsed nextDataParsed, CancellationToken cancellationToken, bool ignoreDataResultErrors = false)
        {
            this.showStatus(String.Format(DlmsProtocol.rsReadingAttributes, obj));
            foreach (DlmsAttributeInfo info in attributeInfo)
            {
                this.showStatus(DlmsProtocol.rsAttribute + " " + info.FullDescription);
            }
            this.Com.DeviceName = DlmsProtocol.rsDLMSDevice;

            // Any mode other than SHORT_NAME goes to the LN path, whose own checks reject a
            // session that has no association.
            if (currentReferencing == DlmsReferencingType.SHORT_NAME)
            {
                readAttributesSN(obj, attributeInfo, nextDataParsed, cancellationToken, ignoreDataResultErrors);
            }
            else
            {
                readAttributesLN(obj, attributeInfo, nextDataParsed, cancellationToken, ignoreDataResultErrors);
            }

            this.showStatus(DlmsProtocol.rsReturnedValue + ": " + obj.DisplayDescription);
            this.showStatus(DlmsProtocol.rsCommandSuccessfull);
        }

        /// <summary>
        /// Reads every attribute of obj at once through attribute 0. Only LN referencing supports
        /// this, and for SN the method throws before anything is sent.
        /// </summary>
        public void ReadAllAttributes(DlmsObject obj, DlmsDataParsed nextDataParsed, CancellationToken cancellationToken)
        {
            this.showStatus(String.Format(DlmsProtocol.rsReadingAllAttributes, obj));
            this.Com.DeviceName = DlmsProtocol.rsDLMSDevice;

            if (currentReferencing == DlmsReferencingType.SHORT_NAME)
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, "DlmsProtocol.ReadAllAttributes: Reading all attributes is not yet implemented for SN referencing.");
            }
            else
            {
                readAllAttributesLN(obj, nextDataParsed, cancellationToken);
            }

            this.showStatus(DlmsProtocol.rsReturnedValue + ": " + obj.DisplayDescription);
            this.showStatus(DlmsProtocol.rsCommandSuccessfull);
        }

        /// <summary>
        /// Reads one attribute through the same SN or LN path as ReadAttributes, then reports the
        /// value. A complex value is shown only by its element count, through rsDlmsComplexValue.
        /// </summary>
        public void ReadAttribute(DlmsObject obj, DlmsAttributeInfo attributeInfo, DlmsDataParsed nextDataParsed, CancellationToken cancellationToken, bool ignoreDataResultError = false)
        {
            this.showStatus(String.Format(DlmsProtocol.rsReadingAttribute, attributeInfo.FullDescription, obj.ToString()));
            this.Com.DeviceName = DlmsProtocol.rsDLMSDevice;

            if (currentReferencing == DlmsReferencingType.SHORT_NAME)
            {
                readAttributesSN(obj, new DlmsAttributeInfo[] { attributeInfo }, nextDataParsed, cancellationToken, ignoreDataResultError);
            }
            else
            {
                readAttributesLN(obj, new DlmsAttributeInfo[] { attributeInfo }, nextDataParsed, cancellationToken, ignoreDataResultError);
            }

            DlmsType attrVal = obj.GetAttributeValue(attributeInfo.AttributeID);
            if (attrVal is DlmsTypeScalerUnit)
            {
                this.showStatus(DlmsProtocol.rsReturnedValue + ": " + attributeInfo.ToString() + " = " + obj.GetAttributeValue(attributeInfo.AttributeID));
            }
            else if (attrVal is DlmsTypeComplex)
            {
                this.showStatus(DlmsProtocol.rsReturnedValue + ": " + attributeInfo.ToString() + " = " + String.Format(DlmsProtocol.rsDlmsComplexValue, (attrVal as DlmsTypeComplex).Count));
            }
            else
            {
                this.showStatus(DlmsProtocol.rsReturnedValue + ": " + attributeInfo.ToString() + " = " + obj.GetAttributeValue(attributeInfo.AttributeID));
            }

            this.showStatus(DlmsProtocol.rsCommandSuccessfull);
        }

        /// <summary>
        /// A null or empty description is replaced by the object's own name for that attribute
        /// before the read.
        /// </summary>
        public void ReadAttribute(DlmsObject obj, sbyte attributeID, String attributeDescription, DlmsSelectiveAccessParams selectiveParams, DlmsDataParsed nextDataParsed, CancellationToken cancellationToken)
        {
            String attrDesc = String.IsNullOrEmpty(attributeDescription) ? obj.GetAttributeName(attributeID) : attributeDescription;
            this.ReadAttribute(obj, new DlmsAttributeInfo(attributeID, attrDesc, selectiveParams), nextDataParsed, cancellationToken);
        }

        /// <summary>
        /// Same read, with no selective access.
        /// </summary>
        public void ReadAttribute(DlmsObject obj, sbyte attributeID, String attributeDescription, DlmsDataParsed nextDataParsed, CancellationToken cancellationToken)
        {
            this.ReadAttribute(obj, attributeID, attributeDescription, null, nextDataParsed, cancellationToken);
        }

        /// <summary>
        /// Reads the value attribute (DlmsData.VALUE_ATTR_ID) of a data object through the SN or LN
        /// path.
        /// </summary>
        public void ReadValue(DlmsData obj, DlmsDataParsed nextDataParsed, CancellationToken cancellationToken, bool ignoreDataResultError = false)
        {
            this.showStatus(String.Format(DlmsProtocol.rsReadingValue, obj));
            this.Com.DeviceName = DlmsProtocol.rsDLMSDevice;

            if (currentReferencing == DlmsReferencingType.SHORT_NAME)
            {
                readAttributesSN(obj, new DlmsAttributeInfo[] {
                new DlmsAttributeInfo(DlmsData.VALUE_ATTR_ID, obj.GetAttributeName(DlmsData.VALUE_ATTR_ID)),
            }, nextDataParsed, cancellationToken, ignoreDataResultError);
            }
            else
            {
                readAttributesLN(obj, new DlmsAttributeInfo[] {
                new DlmsAttributeInfo(DlmsData.VALUE_ATTR_ID, obj.GetAttributeName(DlmsData.VALUE_ATTR_ID)),
            }, nextDataParsed, cancellationToken, ignoreDataResultError);
            }

            this.showStatus(DlmsProtocol.rsReturnedValue + ": " + obj.DisplayDescription);
            this.showStatus(DlmsProtocol.rsCommandSuccessfull);
        }

        /// <summary>
        /// Reads the value, status and capture time of an extended register in one call. The LN
        /// path may still split them into several requests if the negotiated PDU size requires it.
        /// </summary>
        public void ReadValueExtended(DlmsExtendedRegister obj, DlmsDataParsed nextDataParsed, CancellationToken cancellationToken, bool ignoreDataResultError = false)
        {
            this.showStatus(String.Format(DlmsProtocol.rsReadingValueExtended, obj));
            this.Com.DeviceName = DlmsProtocol.rsDLMSDevice;

            if (currentReferencing == DlmsReferencingType.SHORT_NAME)
            {
                readAttributesSN(obj, new DlmsAttributeInfo[] {
                new DlmsAttributeInfo(DlmsExtendedRegister.VALUE_ATTR_ID,  obj.GetAttributeName(DlmsExtendedRegister.VALUE_ATTR_ID)),
                new DlmsAttributeInfo(DlmsExtendedRegister.STATUS_ATTR_ID, obj.GetAttributeName(DlmsExtendedRegister.STATUS_ATTR_ID)),
                new DlmsAttributeInfo(DlmsExtendedRegister.CAPTURE_TIME_ATTR_ID, obj.GetAttributeName(DlmsExtendedRegister.CAPTURE_TIME_ATTR_ID)),
            }, nextDataParsed, cancellationToken, ignoreDataResultError);
            }
            else
            {
                readAttributesLN(obj, new DlmsAttributeInfo[] {
                new DlmsAttributeInfo(DlmsExtendedRegister.VALUE_ATTR_ID, obj.GetAttributeName(DlmsExtendedRegister.VALUE_ATTR_ID)),
                new DlmsAttributeInfo(DlmsExtendedRegister.STATUS_ATTR_ID, obj.GetAttributeName(DlmsExtendedRegister.STATUS_ATTR_ID)),
                new DlmsAttributeInfo(DlmsExtendedRegister.CAPTURE_TIME_ATTR_ID, obj.GetAttributeName(DlmsExtendedRegister.CAPTURE_TIME_ATTR_ID)),
            }, nextDataParsed, cancellationToken, ignoreDataResultError);
            }

            this.showStatus(DlmsProtocol.rsReturnedValue + ": " + obj.DisplayDescription);
            this.showStatus(DlmsProtocol.rsCommandSuccessfull);
        }

        /// <summary>
        /// Reads only the clock's time attribute.
        /// </summary>
        public void ReadTime(DlmsClock obj, DlmsDataParsed nextDataParsed, CancellationToken cancellationToken, bool ignoreDataResultError = false)
        {
            this.showStatus(DlmsProtocol.rsReadingTime);
            this.Com.DeviceName = DlmsProtocol.rsDLMSDevice;

            if (currentReferencing == DlmsReferencingType.SHORT_NAME)
            {
                readAttributesSN(obj, new DlmsAttributeInfo[] {
                new DlmsAttributeInfo(DlmsClock.TIME_ATTR_ID,  obj.GetAttributeName(DlmsClock.TIME_ATTR_ID)),
            }, nextDataParsed, cancellationToken, ignoreDataResultError);
            }
            else
            {
                readAttributesLN(obj, new DlmsAttributeInfo[] {
                new DlmsAttributeInfo(DlmsClock.TIME_ATTR_ID, obj.GetAttributeName(DlmsClock.TIME_ATTR_ID)),
            }, nextDataParsed, cancellationToken, ignoreDataResultError);
            }

            this.showStatus(DlmsProtocol.rsReturnedValue + ": " + obj.DisplayDescription);
            this.showStatus(DlmsProtocol.rsCommandSuccessfull);
        }

        /// <summary>
        /// Reads only the output state attribute of the disconnect control object.
        /// </summary>
        public void ReadDisconnector(DlmsDisconnectControl obj, DlmsDataParsed nextDataParsed, CancellationToken cancellationToken, bool ignoreDataResultError = false)
        {
            this.showStatus(DlmsProtocol.rsReadingDisconnector);
            this.Com.DeviceName = DlmsProtocol.rsDLMSDevice;

            if (currentReferencing == DlmsReferencingType.SHORT_NAME)
            {
                readAttributesSN(obj, new DlmsAttributeInfo[] {
                new DlmsAttributeInfo(DlmsDisconnectControl.OUTPUT_STATE_ATTR_ID,  obj.GetAttributeName(DlmsDisconnectControl.OUTPUT_STATE_ATTR_ID)),
            }, nextDataParsed, cancellationToken, ignoreDataResultError);
            }
            else
            {
                readAttributesLN(obj, new DlmsAttributeInfo[] {
                new DlmsAttributeInfo(DlmsDisconnectControl.OUTPUT_STATE_ATTR_ID, obj.GetAttributeName(DlmsDisconnectControl.OUTPUT_STATE_ATTR_ID)),
            }, nextDataParsed, cancellationToken, ignoreDataResultError);
            }

            this.showStatus(DlmsProtocol.rsReturnedValue + ": " + obj.DisplayDescription);
            this.showStatus(DlmsProtocol.rsCommandSuccessfull);
        }

        /// <summary>
        /// Reads the device's object list and turns each entry into a DlmsObject. obisToRead names
        /// the association object on the LN path, while the SN path reads a fixed base name.
        /// objectList holds one element per entry the device listed, or is empty when no list came
        /// back.
        /// </summary>
        public void ReadObjectList(out DlmsObject[] objectList, DlmsDataParsed nextDataParsed, String obisToRead, CancellationToken cancellationToken)
        {
            this.showStatus(DlmsProtocol.rsReadingObjectList);
            this.Com.DeviceName = DlmsProtocol.rsDLMSDevice;

            if (currentReferencing == DlmsReferencingType.SHORT_NAME)
            {
                readObjectListSN(out objectList, nextDataParsed, cancellationToken);
            }
            else
            {
                readObjectListLN(out objectList, nextDataParsed, obisToRead, cancellationToken);
            }

            this.showStatus(DlmsProtocol.rsReturnedObjects + ": " + objectList.Length);
            this.showStatus(DlmsProtocol.rsCommandSuccessfull);
        }

        /// <summary>
        /// Same as above. On the LN path, a non-empty classIds restricts the list through a
        /// selective-access class selector.
        /// </summary>
        public void ReadObjectList(out DlmsObject[] objectList, ushort[] classIds, DlmsDataParsed nextDataParsed, String obisToRead, CancellationToken cancellationToken)
        {
            this.showStatus(DlmsProtocol.rsReadingObjectList);
            this.Com.DeviceName = DlmsProtocol.rsDLMSDevice;

            if (currentReferencing == DlmsReferencingType.SHORT_NAME)
            {
                readObjectListSN(out objectList, classIds, nextDataParsed, cancellationToken);
            }
            else
            {
                readObjectListLN(out objectList, classIds, nextDataParsed, obisToRead, cancellationToken);
            }

            this.showStatus(DlmsProtocol.rsReturnedObjects + ": " + objectList.Length);
            this.showStatus(DlmsProtocol.rsCommandSuccessfull);
        }

        /// <summary>
        /// Reads the profile buffer between dtFrom and dtTo through a range selector. Both dates
        /// are encoded in the local time zone, with ignoreDst passed to DlmsTypeDateTime, and
        /// selectedColumns narrows the columns. With parsePartialResponse, rows received before a
        /// DLMS or communication error are kept in obj.Buffer, and their count is reported before
        /// the error is raised again.
        /// </summary>
        public void ReadProfile(DlmsProfileGeneric obj, DateTime dtFrom, DateTime dtTo, DlmsTypeObjectDefinition clockDefinition, DlmsTypeObjectDefinitionList selectedColumns,
            bool ignoreDst, bool parsePartialResponse, DlmsDataParsed nextDataParsed, CancellationToken cancellationToken)
        {
            this.showStatus(String.Format(DlmsProtocol.rsReadingProfile, obj.ToString(), dtFrom, dtTo));
            this.Com.DeviceName = DlmsProtocol.rsDLMSDevice;

            DlmsSelectiveAccessParams range = DlmsProfileGeneric.CreateBufferRangeSelector(clockDefinition, new DlmsTypeDateTime(dtFrom, TimeZoneInfo.Local, ignoreDst),
                new DlmsTypeDateTime(dtTo, TimeZoneInfo.Local, ignoreDst), selectedColumns);

            DlmsAttributeInfo ai = new DlmsAttributeInfo(DlmsProfileGeneric.BUFFER_ATTR_ID, obj.GetAttributeName(DlmsProfileGeneric.BUFFER_ATTR_ID), range);

            try
            {
                if (currentReferencing == DlmsReferencingType.SHORT_NAME)
                {
                    readAttributesSN(obj, new DlmsAttributeInfo[] { ai }, nextDataParsed, cancellationToken, false, parsePartialResponse);
                }
                else
                {
                    readAttributesLN(obj, new DlmsAttributeInfo[] { ai }, nextDataParsed, cancellationToken, false, parsePartialResponse);
                }

                // The buffer is read as a complex value, and its Count is reported as the number
                // of rows.
                this.showStatus(String.Format(DlmsProtocol.rsBufferCount, (obj.Buffer as DlmsTypeComplex).Count));
                this.showStatus(DlmsProtocol.rsCommandSuccessfull);
            }
            catch (DlmsException)
            {
                // The row count is reported only when partial parsing was requested and a buffer
                // was filled. The original exception is raised again in every case.
                if (parsePartialResponse)
                {
                    if (obj.Buffer != null)
                    {
                        this.showStatus(String.Format(DlmsProtocol.rsBufferCount, (obj.Buffer as DlmsTypeComplex).Count));
                    }
                }

                throw;
            }
            catch (ComException)
            {
                if (parsePartialResponse)
                {
                    if (obj.Buffer != null)
                    {
                        this.showStatus(String.Format(DlmsProtocol.rsBufferCount, (obj.Buffer as DlmsTypeComplex).Count));
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Sends new keys, wrapped under kek, through the key_transfer method of a security setup
        /// object. Only keys with at least one byte are included, and the status lists each one as
        /// name(bits); for example, a 16-byte GUEK appears as GUEK(128). Returns true when the
        /// action result is 0 or when no key was given, and false when no result came back.
        /// </summary>
        public bool TransferKeys(DlmsSecuritySetup obj, Byte securitySuiteId, ByteBuffer kek, ByteBuffer newGuek, ByteBuffer newGbek, ByteBuffer newGak, ByteBuffer newKek, CancellationToken cancellationToken)
        {
            StringBuilder sb = new StringBuilder();
            if (newGuek != null && newGuek.Count > 0)
            {
                sb.Append(String.Format("GUEK({0}), ", newGuek.Count * 8));
            }
            if (newGbek != null && newGbek.Count > 0)
            {
                sb.Append(String.Format("GBEK({0}), ", newGbek.Count * 8));
            }
            if (newGak != null && newGak.Count > 0)
            {
                sb.Append(String.Format("GAK({0}), ", newGak.Count * 8));
            }
            if (newKek != null && newKek.Count > 0)
            {
                sb.Append(String.Format("KEK({0}), ", newKek.Count * 8));
            }

            if (sb.Length > 0)
            {
                // Removes the trailing comma and space left by the last append: "GUEK(128),
                // GAK(256), " becomes "GUEK(128), GAK(256)".
                sb.Remove(sb.Length - 2, 2);
                this.showStatus(String.Format(DlmsProtocol.rsWritingKeys, sb.ToString()));

                // The key-encrypting key is required only when some key is sent. With an empty
                // list no check is made and nothing is sent.
                if (kek == null || kek.Count == 0)
                {
                    throw new DlmsException(DlmsProtocol.rsMasterKeyNotDefined);
                }

                DlmsActionResponse result;
                // CreateAesKeyTransferData wraps the new keys for the given security suite. A
                // non-success result raises DATA_ACCESS_ERROR inside the action path before this
                // call returns.
                this.InvokeMethod(obj, DlmsSecuritySetup.KEY_TRANSFER_METH_ID, "key_transfer", DlmsDataSecurity.CreateAesKeyTransferData(securitySuiteId, kek, newGuek, newGbek, newGak, newKek), out result, cancellationToken);

                if (result != null)
                {
                    return result.ActionResult.Value == 0;
                }

                return false;
            }
            else
            {
                this.showStatus(String.Format(DlmsProtocol.rsWritingKeys, "(NONE)"));
                return true;
            }
        }

        /// <summary>
        /// Agrees new keys with the device through key_agreement. For each requested key, a new
        /// ECDH instance from CreateEcdh is used, together with privateSigningKey, to build that
        /// key's agreement data. The device's answer for each key must verify against
        /// publicSigningKeyCertificate, and the derived key is then appended to the caller's
        /// buffer. A buffer counts as requested when it is non-null, even if empty. Returns true on
        /// success or when no key was requested, and false when the action result is missing or
        /// non-zero.
        /// </summary>
        public bool KeyAgreement(DlmsSecuritySetup obj, Byte securitySuiteId, ByteBuffer clientSysTitle, ByteBuffer serverSysTitle, Byte[] privateSigningKey,
            Byte[] publicSigningKeyCertificate, ByteBuffer newGuek, ByteBuffer newGbek, ByteBuffer newGak, ByteBuffer newKek, CancellationToken cancellationToken)
        {
            StringBuilder sb = new StringBuilder();
            List<DlmsTypeKeyAgreementData> keyAgreementData = new List<DlmsTypeKeyAgreementData>();

            // Each ECDH instance exists only when its key is requested, and a using statement with
            // a null resource skips disposal. The nesting keeps all four instances alive until the
            // response has been turned into keys.
            using (System.Security.Cryptography.ECDiffieHellmanCng ecdhGuek = newGuek == null ? null : DlmsDataSecurity.CreateEcdh(securitySuiteId))
            {
                if (newGuek != null)
                {
                    sb.Append("GUEK, ");
                    // Key IDs follow one fixed mapping, used both here and when reading the
                    // response: 0 GUEK, 1 GBEK, 2 GAK, 3 KEK.
                    keyAgreementData.Add(DlmsDataSecurity.CreateEcdhKeyAgreemntData(securitySuiteId, 0, privateSigningKey, ecdhGuek));
                }

                using (System.Security.Cryptography.ECDiffieHellmanCng ecdhGbek = newGbek == null ? null : DlmsDataSecurity.CreateEcdh(securitySuiteId))
                {
                    if (newGbek != null)
                    {
                        sb.Append("GBEK, ");
                        keyAgreementData.Add(DlmsDataSecurity.CreateEcdhKeyAgreemntData(securitySuiteId, 1, privateSigningKey, ecdhGbek));
                    }

                    using (System.Security.Cryptography.ECDiffieHellmanCng ecdhGak = newGak == null ? null : DlmsDataSecurity.CreateEcdh(securitySuiteId))
                    {
                        if (newGak != null)
                        {
                            sb.Append("GAK, ");
                            keyAgreementData.Add(DlmsDataSecurity.CreateEcdhKeyAgreemntData(securitySuiteId, 2, privateSigningKey, ecdhGak));
                        }

                        using (System.Security.Cryptography.ECDiffieHellmanCng ecdhKek = newKek == null ? null : DlmsDataSecurity.CreateEcdh(securitySuiteId))
                        {
                            if (newKek != null)
                            {
                                sb.Append("KEK, ");
                                keyAgreementData.Add(DlmsDataSecurity.CreateEcdhKeyAgreemntData(securitySuiteId, 3, privateSigningKey, ecdhKek));
                            }

                            if (keyAgreementData.Count > 0)
                            {
                                // The same trimming as in TransferKeys turns "GUEK, KEK, " into
                                // "GUEK, KEK".
                                sb.Remove(sb.Length - 2, 2);
                                this.showStatus(String.Format(DlmsProtocol.rsCreatingKeys, sb.ToString()));

                                DlmsActionResponse result;
                                this.InvokeMethod(obj, DlmsSecuritySetup.KEY_AGREEMENT_METH_ID, "key_agreement", new DlmsTypeKeyAgreementDataArray(new DlmsTypeArray(keyAgreementData.ToArray())), out result, cancellationToken);

                                // A successful response must carry an array of key agreement data.
                                // An empty or differently typed result raises COMMUNICATION_FAULT
                                // before any key is derived.
                                if (result != null && result.ActionResult.Value == 0)
                                {
                                    if (result.DataResult == null)
                                    {
                                        throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, DlmsProtocol.rsEmptyResponse);
                                    }

                                    if (!(result.DataResult.Data is DlmsTypeArray))
                                    {
                                        throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, DlmsProtocol.rsUnexpectedResponse);
                                    }

                                    // Each requested key ID must appear in the response and pass
                                    // the ECDSA check against the certificate. Only then is the
                                    // key derived from both system titles and the local ECDH
                                    // instance. Keys are handled in ID order, so a failure on a
                                    // later key leaves the earlier buffers already filled.
                                    DlmsTypeKeyAgreementDataArray keyAgreementArr = new DlmsTypeKeyAgreementDataArray(result.DataResult.Data as DlmsTypeArray);
                                    if (newGuek != null)
                                    {
                                        DlmsTypeKeyAgreementData keyMaterial = keyAgreementArr.GetByKeyID(0);
                                        if (keyMaterial == null)
                                        {
                                            throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, String.Format(DlmsProtocol.rsKeyMaterialNotFound, "GUEK"));
                                        }

                                        if (!DlmsDataSecurity.VerifyKeyAgreementEcdsaSignature(securitySuiteId, 0, keyMaterial.Data.ValueAsRawData, publicSigningKeyCertificate))
                                        {
                                            throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, String.Format("Key material verification failed ({0})", "GUEK"));
                                        }

                                        newGuek.Add(DlmsDataSecurity.GetGeneratedKey(securitySuiteId, clientSysTitle, serverSysTitle, 0, keyMaterial.Data.ValueAsRawData, ecdhGuek));
                                    }

                                    if (newGbek != null)
                                    {
                                        DlmsTypeKeyAgreementData keyMaterial = keyAgreementArr.GetByKeyID(1);
                                        if (keyMaterial == null)
                                        {
                                            throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, String.Format(DlmsProtocol.rsKeyMaterialNotFound, "GBEK"));
                                        }

                                        if (!DlmsDataSecurity.VerifyKeyAgreementEcdsaSignature(securitySuiteId, 1, keyMaterial.Data.ValueAsRawData, publicSigningKeyCertificate))
                                        {
                                            throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, String.Format("Key material verification failed ({0})", "GBEK"));
                                        }

                                        newGbek.Add(DlmsDataSecurity.GetGeneratedKey(securitySuiteId, clientSysTitle, serverSysTitle, 1, keyMaterial.Data.ValueAsRawData, ecdhGbek));
                                    }

                                    if (newGak != null)
                                    {
                                        DlmsTypeKeyAgreementData keyMaterial = keyAgreementArr.GetByKeyID(2);
                                        if (keyMaterial == null)
                                        {
                                            throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, String.Format(DlmsProtocol.rsKeyMaterialNotFound, "GAK"));
                                        }

                                        if (!DlmsDataSecurity.VerifyKeyAgreementEcdsaSignature(securitySuiteId, 2, keyMaterial.Data.ValueAsRawData, publicSigningKeyCertificate))
                                        {
                                            throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, String.Format("Key material verification failed ({0})", "GAK"));
                                        }

                                        newGak.Add(DlmsDataSecurity.GetGeneratedKey(securitySuiteId, clientSysTitle, serverSysTitle, 2, keyMaterial.Data.ValueAsRawData, ecdhGak));
                                    }

                                    if (newKek != null)
                                    {
                                        DlmsTypeKeyAgreementData keyMaterial = keyAgreementArr.GetByKeyID(3);
                                        if (keyMaterial == null)
                                        {
                                            throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, String.Format(DlmsProtocol.rsKeyMaterialNotFound, "KEK"));
                                        }

                                        if (!DlmsDataSecurity.VerifyKeyAgreementEcdsaSignature(securitySuiteId, 3, keyMaterial.Data.ValueAsRawData, publicSigningKeyCertificate))
                                        {
                                            throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, String.Format("Key material verification failed ({0})", "KEK"));
                                        }

                                        newKek.Add(DlmsDataSecurity.GetGeneratedKey(securitySuiteId, clientSysTitle, serverSysTitle, 3, keyMaterial.Data.ValueAsRawData, ecdhKek));
                                    }

                                    return true;
                                }

                                // Reached when the device gave no result or a non-zero one. No
                                // buffer is changed in that case.
                                return false;
                            }
                            else
                            {
                                this.showStatus(String.Format(DlmsProtocol.rsCreatingKeys, "(NONE)"));
                                return true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes attributes of one object, with one value per attribute at the same index; a count
        /// mismatch throws before anything is sent. The SN or LN path chooses between block
        /// transfer, a normal request and list requests. Broadcast is refused with block transfer
        /// on both paths, and on the LN path also when a list would need more than one request.
        /// </summary>
        public void WriteAttributes(DlmsObject obj, DlmsAttributeInfo[] attributeInfo, DlmsType[] values, CancellationToken cancellationToken, bool broadcast = false)
        {
            if (attributeInfo.Length != values.Length)
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, "DlmsProtocol.WriteAttributes: Inconsitent Attributes and Values count.");
            }

            this.showStatus(String.Format(DlmsProtocol.rsWritingAttributes, obj));
            for (int i = 0; i < attributeInfo.Length; ++i)
            {
                this.showStatus(DlmsProtocol.rsAttribute + " " + attributeInfo[i].FullDescription);
            }
            this.Com.DeviceName = DlmsProtocol.rsDLMSDevice;

            if (currentReferencing == DlmsReferencingType.SHORT_NAME)
            {
                writeAttributesSN(obj, attributeInfo, values, broadcast, cancellationToken);
            }
            else
            {
                writeAttributesLN(obj, attributeInfo, values, broadcast, cancellationToken);
            }

            this.showStatus(DlmsProtocol.rsCommandSuccessfull);
        }

        public void WriteAttribute(DlmsObject obj, DlmsAttributeInfo attributeInfo, DlmsType value, CancellationToken cancellationToken, bool broadcast = false)
        {
            // Wraps one attribute and its value into one-element arrays for WriteAttributes.
            this.WriteAttributes(obj, new DlmsAttributeInfo[] { attributeInfo }, new DlmsType[] { value }, cancellationToken, broadcast);
        }

        public void WriteAttribute(DlmsObject obj, sbyte attributeId, DlmsSelectiveAccessParams selectiveAccess, DlmsType value, CancellationToken cancellationToken, bool broadcast = false)
        {
            // Builds the attribute info from the ID, an empty description and the given selective
            // access.
            WriteAttributes(obj, new DlmsAttributeInfo[] { new DlmsAttributeInfo(attributeId, "", selectiveAccess) }, new DlmsType[] { value }, cancellationToken, broadcast);
        }

        public void WriteAttribute(DlmsObject obj, sbyte attributeId, DlmsType value, CancellationToken cancellationToken, bool broadcast = false)
        {
            // Same as above, without selective access.
            WriteAttributes(obj, new DlmsAttributeInfo[] { new DlmsAttributeInfo(attributeId, "") }, new DlmsType[] { value }, cancellationToken, broadcast);
        }

        /// <summary>
        /// Invokes methods on one object. Only LN referencing supports actions, and for SN the
        /// method throws before sending. results receives the action responses of the methods
        /// answered, in request order.
        /// </summary>
        public void InvokeMethods(DlmsObject obj, DlmsMethodInfo[] methodInfo, out DlmsActionResponse[] results, CancellationToken cancellationToken, bool broadcast = false)
        {
            this.showStatus(String.Format(rsInvokingMethods, obj));
            foreach (DlmsMethodInfo info in methodInfo)
            {
                this.showStatus(DlmsProtocol.rsMethod + " " + info.FullDescription);
            }
            this.Com.DeviceName = DlmsProtocol.rsDLMSDevice;

            if (currentReferencing == DlmsReferencingType.SHORT_NAME)
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, "DlmsProtocol.InvokeMethods: Invoking of methods in SN not implemented.");
            }
            else
            {
                invokeMethodsLN(obj, methodInfo, out results, broadcast, cancellationToken);
            }

            this.showStatus(DlmsProtocol.rsCommandSuccessfull);
        }

        /// <summary>
        /// Single-method form. In C#, out parameters refer to the caller's variable, so an array
        /// assigned inside the action path before an exception is already visible in resultArr. The
        /// finally block copies its first element, so callers such as VerifyImage can read the
        /// device's result even when the call throws.
        /// </summary>
        public void InvokeMethod(DlmsObject obj, DlmsMethodInfo methodInfo, out DlmsActionResponse result, CancellationToken cancellationToken, bool broadcast = false)
        {
            DlmsActionResponse[] resultArr = null;
            try
            {
                this.InvokeMethods(obj, new DlmsMethodInfo[] { methodInfo }, out resultArr, cancellationToken, broadcast);
            }
            finally
            {
                if (resultArr != null && resultArr.Length > 0)
                {
                    result = resultArr[0];
                }
                else
                {
                    result = null;
                }
            }
        }

        public void InvokeMethod(DlmsObject obj, sbyte methodId, String methodDescription, DlmsType invocationParameters, out DlmsActionResponse result, CancellationToken cancellationToken, bool broadcast = false)
        {
            // Builds the method info from the ID, the description and the invocation parameters.
            this.InvokeMethod(obj, new DlmsMethodInfo(methodId, methodDescription, invocationParameters), out result, cancellationToken, broadcast);
        }

        public void InvokeMethod(DlmsObject obj, sbyte methodId, String methodDescription, out DlmsActionResponse result, CancellationToken cancellationToken, bool broadcast = false)
        {
            // Same as above, for a method without parameters.
            this.InvokeMethod(obj, new DlmsMethodInfo(methodId, methodDescription), out result, cancellationToken, broadcast);
        }

        /// <summary>
        /// Runs one raw exchange for callers that hold an already encoded APDU. The input is copied
        /// so the exchange works on its own buffer; the caller's buffer is then cleared and, unless
        /// this is a broadcast, refilled with the reply. No association check is made here.
        /// </summary>
        public void DoDlmsComunication(ByteBuffer data, bool broadcast, CancellationToken cancelToken)
        {
            ByteBuffer output = new ByteBuffer(data);
            doDlmsCommunication(ref output, broadcast, cancelToken);
            data.Clear();
            if (!broadcast)
            {
                data.Add(output);
            }
        }

        /// <summary>
        /// Decodes a PLC event notification from raw bytes. Returns false when no notification
        /// could be extracted, with the outputs left at zero and null. Otherwise it unwraps the PLC
        /// frame to get the meter and SAP addresses, parses the notification, logs its time and
        /// requires its object to be a profile generic.
        /// </summary>
        public static bool DispatchPlcEvent(ByteBuffer data, AddDispatchMessage addLogLine, out ushort meterAddress, out byte sapAddress, out DlmsProfileGeneric events)
        {
            meterAddress = 0;
            sapAddress = 0;
            events = null;

            data = PlcFrameWrapper.ExtractEventNotification(data);
            byte snLength;
            ushort llHeader;

            // An empty extraction means the bytes held no event notification.
            if (data.Count == 0)
            {
                return false;
            }
            else
            {
                data = PlcFrameWrapper.UnWrap(data, out snLength, out sapAddress, out llHeader, out meterAddress);
            }

            DateTime currDate;
            DlmsObject obj;
            DlmsFrame.Parse_EventNotificationRequest(data, out currDate, out obj);
            addLogLine(String.Format(DlmsProtocol.rsEventNotificationReceived, currDate));
            // Only profile generic objects are accepted. Any other object raises ARGUMENT_ERROR
            // after the log line has been written.
            if (!(obj is DlmsProfileGeneric))
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, "DlmsProtocol.DispatchPlcEvent: Unsupported event notification request.");
            }

            events = obj as DlmsProfileGeneric;
            return true;
        }

        /// <summary>
        /// TCP counterpart of DispatchPlcEvent. It returns false while IsWpdu01Complete reports the
        /// wrapper PDU as incomplete, so the caller can wait for more bytes. A complete PDU is
        /// unwrapped and its notification is parsed as in the PLC case.
        /// </summary>
        public static bool DispatchTcpEvent(ByteBuffer data, AddDispatchMessage addLogLine, out byte meterAddress, out byte sapAddress, out DlmsProfileGeneric events)
        {
            meterAddress = 0;
            sapAddress = 0;
            events = null;

            if (!DlmsFrameWrapper.IsWpdu01Complete(data))
            {
                return false;
            }

            ushort serverIdV2, clientId;
            data = DlmsFrameWrapper.UnWrap01(data, out serverIdV2, out clientId);
            // The wrapper's server ID carries both the SAP and the meter address, and
            // ParseServerWPort separates them.
            DlmsFrameWrapper.ParseServerWPort(serverIdV2, out sapAddress, out meterAddress);

            DateTime currDate;
            DlmsObject obj;
            DlmsFrame.Parse_EventNotificationRequest(data, out currDate, out obj);
            addLogLine(String.Format(DlmsProtocol.rsEventNotificationReceived, currDate));
            if (!(obj is DlmsProfileGeneric))
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, "DlmsProtocol.DispatchTcpEvent: Unsupported event notification request.");
            }

            events = obj as DlmsProfileGeneric;
            return true;
        }

        /// <summary>
        /// Scans bytes that may hold several wrapper PDUs and returns the first event notification
        /// whose object is a profile generic, or null when none is found. PDUs of other kinds are
        /// skipped. The input is copied, so the caller's buffer is not consumed.
        /// </summary>
        public static DlmsEventData ParseIpEvent(ByteBuffer data)
        {
            DateTime currDate;
            DlmsObject obj;

            ByteBuffer input = new ByteBuffer(data);
            ushort serverIdV2, clientId;
            while (input.Count > 0)
            {
                ByteBuffer pdu = DlmsFrameWrapper.ExtractNextWpdu01(input);
                // An empty result from ExtractNextWpdu01 ends the scan, so trailing bytes that do
                // not form a whole PDU are ignored.
                if (pdu.Count <= 0)
                {
                    break;
                }

                // Drops the extracted PDU from the front of the copy before looking at the next
                // one. For example, 30 bytes holding PDUs of 12 and 18 bytes take two passes.
                input.RemoveRange(pdu.Count);
                ByteBuffer pduUnwrapped = DlmsFrameWrapper.UnWrap01(pdu, out serverIdV2, out clientId);

                if (DlmsFrame.Is_EventNotificationRequest(pduUnwrapped))
                {
                    DlmsFrame.Parse_EventNotificationRequest(pduUnwrapped, out currDate, out obj);

                    if (obj is DlmsProfileGeneric)
                    {
                        byte sapAddress, meterAddress;
                        DlmsFrameWrapper.ParseServerWPort(serverIdV2, out sapAddress, out meterAddress);
                        return new DlmsEventData(meterAddress, sapAddress, currDate, obj as DlmsProfileGeneric);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same scan for data notifications. It returns the first one whose body is a structure,
        /// together with its addresses and time, or null.
        /// </summary>
        public static DlmsNotificationData ParseIpNotification(ByteBuffer data)
        {
            DateTime currDate;
            DlmsType obj;

            ByteBuffer input = new ByteBuffer(data);
            ushort serverIdV2, clientId;
            while (input.Count > 0)
            {
                ByteBuffer pdu = DlmsFrameWrapper.ExtractNextWpdu01(input);
                if (pdu.Count <= 0)
                {
                    break;
                }

                input.RemoveRange(pdu.Count);
                ByteBuffer pduUnwrapped = DlmsFrameWrapper.UnWrap01(pdu, out serverIdV2, out clientId);

                if (DlmsFrame.Is_DataNotificationRequest(pduUnwrapped))
                {
                    DlmsFrame.Parse_DataNotificationRequest(pduUnwrapped, out currDate, out obj);

                    if (obj is DlmsTypeStructure)
                    {
                        byte sapAddress, meterAddress;
                        DlmsFrameWrapper.ParseServerWPort(serverIdV2, out sapAddress, out meterAddress);
                        return new DlmsNotificationData(meterAddress, sapAddress, currDate, obj as DlmsTypeStructure);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Uploads a firmware image through an image transfer object. Order: check that transfer is
        /// enabled, read the block size, work out the block count, resume or initiate the transfer,
        /// send the blocks, resend any the device reports missing, then optionally verify and
        /// activate. forceRestartUpload skips reading the device's status, so a new transfer is
        /// always initiated. Blocks are read from the stream's current position, while resends seek
        /// from its start, so the stream is expected at position 0. When given, updateProgress
        /// receives the step count, the finished steps and log lines.
        /// </summary>
        public void TransferImage(DlmsImageTransfer imgTransfer, Stream firmwareFileStream, String imageIdentifier, bool forceRestartUpload, bool verifyImage, bool activateImage, CancellationToken cancellationToken,
            ITransferImageProgess updateProgress = null, Action methodToDoWhileWaitingOnVerification = null)
        {
            if (updateProgress != null)
            {
                if (forceRestartUpload)
                {
                    updateProgress.LogStatus(rsStartingFwUpgrade + ". " + rsForcingToUploadAll + "...");
                }
                else
                {
                    updateProgress.LogStatus(rsStartingFwUpgrade + ". " + rsTryingToContinueUploading + "...");
                }
                updateProgress.LogStatus(String.Format(rsFirmwareImageSize + ".", firmwareFileStream.Length));
            }

            // The read fills imgTransfer's attribute. A disabled transfer stops everything before
            // any block is sent.
            this.ReadAttribute(imgTransfer, DlmsImageTransfer.IMAGE_TRANSFER_ENABLED_ATTR_ID, "image_transfer_enabled", null, cancellationToken);
            if (!imgTransfer.ImageTransferEnabled.Value)
            {
                throw new DlmsException(rsImageTransferNotEnabled);
            }

            this.ReadAttribute(imgTransfer, DlmsImageTransfer.IMAGE_BLOCK_SIZE_ATTR_ID, "", null, cancellationToken);
            // The device's block size sets the number of blocks, rounding up. For example, 1000
            // bytes in blocks of 200 give 5 blocks, and 1001 bytes give 6, the last holding 1
            // byte.
            int blockSize = (int)imgTransfer.ImageBlockSize.ValueAsDouble;
            long blockCount = firmwareFileStream.Length / blockSize;
            if (firmwareFileStream.Length % blockSize != 0)
            {
                ++blockCount;
            }

            if (updateProgress != null)
            {
                updateProgress.SetAllSteps(blockCount);
                updateProgress.SetFinishedSteps(0);
                updateProgress.LogStatus(String.Format(rsUploadBlockSize + ".", blockSize));
            }

            byte status;
            // With a forced restart the status is treated as not initiated, which leads to a new
            // image_transfer_initiate below.
            if (forceRestartUpload)
            {
                status = (byte)DlmsImageTransfer.ImageTransferStatusValue.ImageTransferNotInitiated;
            }
            else
            {
                this.ReadAttribute(imgTransfer, DlmsImageTransfer.IMAGE_TRANSFER_STATUS_ATTR_ID, "image_transfer_status", null, cancellationToken);
                status = imgTransfer.ImageTransferStatus.Value;
            }

            UInt32 firstNotTransferBlock;
            byte[] blockBuffer;
            UInt32 i;
            // Only a transfer that is already initiated is resumed, from the first block number
            // the device reports as not transferred. Any other status starts a new transfer.
            if (status == (byte)DlmsImageTransfer.ImageTransferStatusValue.ImageTransferInitiated)
            {
                this.ReadAttribute(imgTransfer, DlmsImageTransfer.IMAGE_FIRST_NOT_TRANSFERED_BLOCK_NUMBER_ATTR_ID, "image_first_not_transferred_block_number", null, cancellationToken);
                firstNotTransferBlock = imgTransfer.ImageFirstNotTransferredBlockNumber.Value;
            }
            else
            {
                // image_transfer_initiate takes the identifier and the total length in bytes as a
                // structure, with the length cast to UInt32. The status is then read back and must
                // be initiated, otherwise the upload is refused.
                DlmsTypeOctetString imageIdentifierData = new DlmsTypeOctetString(imageIdentifier);
                DlmsTypeDoubleLongUnsigned totalFirmwareLength = new DlmsTypeDoubleLongUnsigned((UInt32)firmwareFileStream.Length);
                DlmsTypeStructure methodData = new DlmsTypeStructure(new DlmsType[] { imageIdentifierData, totalFirmwareLength });
                DlmsActionResponse fupInitResult;
                this.InvokeMethod(imgTransfer, DlmsImageTransfer.METHOD_IMAGE_TRANSFER_INITIATE, "image_transfer_initiate", methodData, out fupInitResult, cancellationToken);

                this.ReadAttribute(imgTransfer, DlmsImageTransfer.IMAGE_TRANSFER_STATUS_ATTR_ID, "image_transfer_status", null, cancellationToken);
                if (imgTransfer.ImageTransferStatus.Value != (byte)DlmsImageTransfer.ImageTransferStatusValue.ImageTransferInitiated)
                {
                    throw new DlmsException(DlmsProtocol.rsImageTransferNotInitiated + ".");
                }

                firstNotTransferBlock = 0;
            }

            if (updateProgress != null)
            {
                updateProgress.LogStatus(String.Format(rsUploadingFirmware + "...", blockCount - firstNotTransferBlock, blockCount));
                updateProgress.SetFinishedSteps(firstNotTransferBlock + 1);
            }

            blockBuffer = new byte[blockSize];
            // Every block is read from the stream, even those the device already has, so the
            // stream position stays in step with the block number i. The token is checked before
            // each block. When Read returns 0, the loop ends with i equal to the number of blocks
            // read, for example 6 for the 1001-byte image.
            for (i = 0; ; ++i)
            {
                cancellationToken.ThrowIfCancellationRequested();
                int length = firmwareFileStream.Read(blockBuffer, 0, blockSize);

                if (length == 0)
                {
                    break;
                }

                // Blocks before firstNotTransferBlock are only read, not sent.
                if (i >= firstNotTransferBlock)
                {
                    this.showStatus(String.Format(rsUploadingBlock + "...", i + 1, blockCount));
                    // The final block is sent with only the bytes read.
                    fupTransferBlock(imgTransfer, i, new DlmsTypeOctetString(new ByteBuffer(blockBuffer).GetRange(0, length)), cancellationToken);
                    if (updateProgress != null)
                    {
                        updateProgress.SetFinishedSteps(i + 1);
                    }
                }
            }
            if (updateProgress != null)
            {
                updateProgress.LogStatus(rsCheckingUpload + "...");
            }
            // The device's first-not-transferred number is compared with the number of blocks
            // read, and any blocks it still lacks are sent again.
            fupCheckAndTransferMissingBlocksWay1(imgTransfer, i, firmwareFileStream, blockBuffer, cancellationToken);

            if (verifyImage)
            {
                VerifyImage(imgTransfer, cancellationToken, updateProgress, methodToDoWhileWaitingOnVerification);
            }

            if (activateImage)
            {
                ActivateImage(imgTransfer, cancellationToken, updateProgress);
            }
        }

        /// <summary>
        /// Starts image_verify and checks its result. Success ends at once. A temporary failure
        /// means verification is running on the device, so the status is polled every 2000 ms, with
        /// methodToDoWhileWaitingOnVerification called between polls, until it leaves verification
        /// initiated; a failed status then raises. Any other result raises
        /// rsImageVerificationFailed.
        /// </summary>
        public void VerifyImage(DlmsImageTransfer imgTransfer, CancellationToken cancellationToken, ITransferImageProgess updateProgress = null, Action methodToDoWhileWaitingOnVerification = null)
        {
            if (updateProgress != null)
            {
                updateProgress.LogStatus(rsVeryfyingImage + "...");
            }

            DlmsActionResponse verifyStatus = null;
            try
            {
                this.InvokeMethod(imgTransfer, DlmsImageTransfer.METHOD_IMAGE_VERIFY, "image_verify", new DlmsTypeInteger(0), out verifyStatus, cancellationToken);
            }
            catch (DlmsException)
            {
                // A failed action still gives its result, which the switch below checks; an error
                // that came before any result is raised.
                if (verifyStatus == null)
                    throw;
            }

            switch (verifyStatus.ActionResult.Value)
            {
                case (byte)DlmsDataAccessResult.Success:
                    break;

                case (byte)DlmsDataAccessResult.TemporaryFailure:
                    // The loop runs at least once. It ends only when the status changes, or when a
                    // wait or a read fails or is cancelled.
                    do
                    {
                        this.Com.Wait(2000, cancellationToken);
                        if (methodToDoWhileWaitingOnVerification != null)
                        {
                            methodToDoWhileWaitingOnVerification();
                        }

                        this.ReadAttribute(imgTransfer, DlmsImageTransfer.IMAGE_TRANSFER_STATUS_ATTR_ID, "", null, cancellationToken);
                    } while (imgTransfer.ImageTransferStatus.Value == (byte)DlmsImageTransfer.ImageTransferStatusValue.ImageVerificationInitiated);

                    // After polling, any status other than verification failed counts as success.
                    if (imgTransfer.ImageTransferStatus.Value == (byte)DlmsImageTransfer.ImageTransferStatusValue.ImageVerificationFailed)
                    {
                        throw new DlmsException(DlmsProtocol.rsImageVerificationFailed);
                    }
                    break;

                default:
                    throw new DlmsException(DlmsProtocol.rsImageVerificationFailed);
            }
        }

        /// <summary>
        /// Starts activation. A temporary failure leads to a single status read: activation
        /// initiated, or any status other than activation failed, is accepted, while activation
        /// failed raises. Unlike VerifyImage, this method does no polling.
        /// </summary>
        public void ActivateImage(DlmsImageTransfer imgTransfer, CancellationToken cancellationToken, ITransferImageProgess updateProgress = null)
        {
            if (updateProgress != null)
            {
                updateProgress.LogStatus(rsActivatingFirmware + "...");
            }

            DlmsActionResponse activateStatus = null;
            try
            {
                this.InvokeMethod(imgTransfer, DlmsImageTransfer.METHOD_ACTIVATE, "activate", new DlmsTypeInteger(0), out activateStatus, cancellationToken);
            }
            catch (DlmsException)
            {
                // A failed action still gives its result, which the switch below checks; an error
                // that came before any result is raised.
                if (activateStatus == null)
                    throw;
            }

            switch (activateStatus.ActionResult.Value)
            {
                case (byte)DlmsDataAccessResult.Success:
                    break;

                case (byte)DlmsDataAccessResult.TemporaryFailure:
                    this.ReadAttribute(imgTransfer, DlmsImageTransfer.IMAGE_TRANSFER_STATUS_ATTR_ID, "", null, cancellationToken);
                    if (imgTransfer.ImageTransferStatus.Value == (byte)DlmsImageTransfer.ImageTransferStatusValue.ImageActivationInitiated)
                    {
                        break;
                    }

                    if (imgTransfer.ImageTransferStatus.Value == (byte)DlmsImageTransfer.ImageTransferStatusValue.ImageActivationFailed)
                    {
                        throw new DlmsException(DlmsProtocol.rsImageActivationFailed);
                    }
                    break;

                default:
                    throw new DlmsException(DlmsProtocol.rsImageActivationFailed);
            }
        }

        /// <summary>
        /// Resends blocks the device still lacks, using its
        /// image_first_not_transferred_block_number. Each pass seeks to that block, reads up to one
        /// block of bytes, sends them and reads the number again, until it reaches
        /// completeBlockCount. For example, with 6 blocks of 200 and the device reporting 3, block
        /// 3 is read from offset 600.
        /// </summary>
        private void fupCheckAndTransferMissingBlocksWay1(DlmsImageTransfer imgTransfer, UInt32 completeBlockCount,
            Stream firmwareStorageCommunicator, byte[] blockBuffer, CancellationToken cancellationToken)
        {
            this.ReadAttribute(imgTransfer, DlmsImageTransfer.IMAGE_FIRST_NOT_TRANSFERED_BLOCK_NUMBER_ATTR_ID, "", null, cancellationToken);

            // The loop variable is reloaded from the device after each send rather than
            // incremented, so the loop ends only when the device reports a number at or past the
            // block count.
            for (UInt32 block = (UInt32)imgTransfer.ImageFirstNotTransferredBlockNumber.ValueAsDouble;
                block < completeBlockCount;
                block = (UInt32)imgTransfer.ImageFirstNotTransferredBlockNumber.ValueAsDouble)
            {
                // Block offsets count from the stream start: block number times block size.
                firmwareStorageCommunicator.Seek(block * blockBuffer.Length, SeekOrigin.Begin);
                int length = firmwareStorageCommunicator.Read(blockBuffer, 0, blockBuffer.Length);

                fupTransferBlock(imgTransfer, block, new DlmsTypeOctetString(new ByteBuffer(blockBuffer).GetRange(0, length)), cancellationToken);

                this.ReadAttribute(imgTransfer, DlmsImageTransfer.IMAGE_FIRST_NOT_TRANSFERED_BLOCK_NUMBER_ATTR_ID, "", null, cancellationToken);
            }
        }

        /// <summary>
        /// True when every bit of the blocks status is set. An empty bit string counts as complete.
        /// </summary>
        private static bool fupCheckTransferComplete(DlmsTypeBitString blocksStatus)
        {
            for (int i = 0; i < blocksStatus.ValueAsArray.Length; ++i)
            {
                if (!blocksStatus.ValueAsArray[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Alternative resend based on the per-block status bit string. For every unset bit, the
        /// block at that index in blocks is sent; the bit string is then read again, until all bits
        /// are set. blocks must hold an entry for each bit index.
        /// </summary>
        private void fupCheckAndTransferMissingBlocksWay2(DlmsImageTransfer imgTransfer, ByteBuffer[] blocks, CancellationToken cancellationToken)
        {
            this.ReadAttribute(imgTransfer, DlmsImageTransfer.IMAGE_TRANSFERED_BLOCKS_STATUS_ATTR_ID, "", null, cancellationToken);

            while (!fupCheckTransferComplete(imgTransfer.ImageTransferedBlocksStatus))
            {
                for (int i = 0; i < imgTransfer.ImageTransferedBlocksStatus.ValueAsArray.Length; ++i)
                {
                    if (!imgTransfer.ImageTransferedBlocksStatus.ValueAsArray[i])
                    {
                        fupTransferBlock(imgTransfer, (UInt32)i, new DlmsTypeOctetString(blocks[i]), cancellationToken);
                    }
                }

                this.ReadAttribute(imgTransfer, DlmsImageTransfer.IMAGE_TRANSFERED_BLOCKS_STATUS_ATTR_ID, "", null, cancellationToken);
            }
        }

        /// <summary>
        /// Sends one block through image_block_transfer, as a structure of the block number and the
        /// data. A non-success result is raised by the action path, so nothing is checked here.
        /// </summary>
        private void fupTransferBlock(DlmsImageTransfer imgTransfer, UInt32 blockNumber, DlmsTypeOctetString blockValue, CancellationToken cancellationToken)
        {
            DlmsTypeStructure methodData = new DlmsTypeStructure(new DlmsType[] { new DlmsTypeDoubleLongUnsigned(blockNumber), blockValue });
            DlmsActionResponse fupBlockResponse;
            this.InvokeMethod(imgTransfer, DlmsImageTransfer.METHOD_IMAGE_BLOCK_TRANSFER, "image_block_transfer", methodData, out fupBlockResponse, cancellationToken);
        }

        /// <summary>
        /// LN read. It checks the association, LN referencing and GET support, then sends the
        /// attributes in batches that GetNextAttributesForGetRequest cuts to fit MaxPduSize and
        /// removes from remainingDescriptors. Each batch's results are stored into obj before the
        /// next batch is sent, so a failure leaves the earlier batches filled.
        /// </summary>
        protected void readAttributesLN(DlmsObject obj, DlmsAttributeInfo[] attributeInfo, DlmsDataParsed nextDataParsed, CancellationToken cancellationToken, bool ignoreDataResultErrors = false, bool parsePartialResponse = false)
        {
            // Starts empty, so a partial fill after an error in the very first exchange stores
            // nothing.
            DlmsDataResult[] dataResults = new DlmsDataResult[0];

            if (associationCounter == 0)
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsNoAssociationCreated);
            }

            if (currentReferencing != DlmsReferencingType.LOGICAL_NAME)
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsAssociationIsNotLN);
            }

            if (!NegotiatedParameters.ConformanceBlock[DlmsTypeConformanceBlock.INDEX_GET])
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsGetIsNotSupported);
            }

            CosemAttributeDecsriptorWithSelection[] remainingDescriptors = CosemAttributeDecsriptorWithSelection.CreateDescriptors(obj, attributeInfo);
            while (remainingDescriptors.Length != 0)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The batch size depends on MaxPduSize and on the negotiated multiple-references
                // conformance bit.
                CosemAttributeDecsriptorWithSelection[] attributeDescriptors = DlmsFrame.GetNextAttributesForGetRequest(NegotiatedParameters.MaxPduSize, NegotiatedParameters.ConformanceBlock[DlmsTypeConformanceBlock.INDEX_MULTIPLE_REFERENCES], ref remainingDescriptors);
                try
                {
                    doGetRequest(attributeDescriptors, out dataResults, parsePartialResponse, nextDataParsed, cancellationToken);
                    fillAttributeValuesGet(obj, attributeDescriptors, dataResults, ignoreDataResultErrors);
                }
                catch (DlmsException)
                {
                    // With partial parsing, the results received before the failure are stored.
                    // Errors from that fill are swallowed, so the exception raised is the original
                    // one.
                    if (parsePartialResponse)
                    {
                        try { fillAttributeValuesGet(obj, attributeDescriptors, dataResults, ignoreDataResultErrors); }
                        catch (DlmsException) { };
                    }
                    throw;
                }
                catch (ComException)
                {
                    if (parsePartialResponse)
                    {
                        try { fillAttributeValuesGet(obj, attributeDescriptors, dataResults, ignoreDataResultErrors); }
                        catch (DlmsException) { };
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// Reads attribute 0, which returns all attributes at once. Besides the usual association,
        /// LN and GET checks, it needs the attribute-0-with-GET conformance bit. It is sent as a
        /// single normal request, without partial parsing.
        /// </summary>
        private void readAllAttributesLN(DlmsObject obj, DlmsDataParsed nextDataParsed, CancellationToken cancellationToken)
        {
            if (associationCounter == 0)
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsNoAssociationCreated);
            }

            if (currentReferencing != DlmsReferencingType.LOGICAL_NAME)
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsAssociationIsNotLN);
            }

            if (!NegotiatedParameters.ConformanceBlock[DlmsTypeConformanceBlock.INDEX_GET])
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsGetIsNotSupported);
            }

            if (!NegotiatedParameters.ConformanceBlock[DlmsTypeConformanceBlock.INDEX_ATTRIBUTE0_SUPPORTED_WITH_GET])
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsGetAttribute0IsNotSupported);
            }

            DlmsDataResult[] dataResults;
            CosemAttributeDecsriptorWithSelection[] attributeDescriptors = new CosemAttributeDecsriptorWithSelection[] { CosemAttributeDecsriptorWithSelection.CreateAttribute0Descriptor(obj) };
            doGetRequest(attributeDescriptors, out dataResults, false, nextDataParsed, cancellationToken);

            fillAttributeValuesGet0(obj, dataResults);
        }

        private void readObjectListLN(out DlmsObject[] objectList, DlmsDataParsed nextDataParsed, String obisToRead, CancellationToken cancellationToken)
        {
            readObjectListLN(out objectList, null, nextDataParsed, obisToRead, cancellationToken);
        }

        /// <summary>
        /// Reads the object list of the association named by obisToRead and builds a DlmsObject for
        /// each entry. An entry whose class is not among DlmsObject.GetClassIds, or whose version
        /// the created object does not support, becomes a DlmsUnimplementedObject placeholder, so
        /// the result keeps one element per listed entry, in device order. Supported entries take
        /// their attribute and method access rights from the list.
        /// </summary>
        private void readObjectListLN(out DlmsObject[] objectList, ushort[] classIds, DlmsDataParsed nextDataParsed, String obisToRead, CancellationToken cancellationToken)
        {
            DlmsTypeOctetString association = new DlmsTypeOctetString(DlmsTypeOctetString.ParseValueObis(obisToRead));
            DlmsAssociationLN obj = new DlmsAssociationLN(association);

            DlmsSelectiveAccessParams selectiveParams = null;
            // A class selector is used only for a non-empty classIds; null or empty reads the
            // whole list.
            if (classIds != null && classIds.Length > 0)
            {
                selectiveParams = obj.CreateObjectListClassSelector(classIds);
            }
            DlmsAttributeInfo attrInfo = new DlmsAttributeInfo(DlmsAssociationLN.OBJECT_LIST_ATTR_ID, obj.GetAttributeName(DlmsAssociationLN.OBJECT_LIST_ATTR_ID), selectiveParams);
            readAttributesLN(obj, new DlmsAttributeInfo[] { attrInfo }, nextDataParsed, cancellationToken);

            ushort[] supportedClasses = DlmsObject.GetClassIds();
            List<DlmsObject> knownObjectList = new List<DlmsObject>();
            if (obj.ObjectList != null)
            {
                for (int i = 0; i < obj.ObjectList.Count; ++i)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (Array.IndexOf(supportedClasses, obj.ObjectList[i].ClassId.Value) != -1)
                    {
                        DlmsObject dlmsObj = obj.ObjectList[i].CreateObject();
                        if (!dlmsObj.ClassVersionSupported(obj.ObjectList[i].Version.Value))
                        {
                            knownObjectList.Add(new DlmsUnimplementedObject(obj.ObjectList[i].LogicalName, obj.ObjectList[i].ClassId, obj.ObjectList[i].Version));
                        }
                        else
                        {
                            dlmsObj.AttributeAccess = obj.ObjectList[i].AccessRights.AttributeAccess;
                            dlmsObj.MethodAccess = obj.ObjectList[i].AccessRights.MethodAccess;
                            knownObjectList.Add(dlmsObj);
                        }
                    }
                    else
                    {
                        knownObjectList.Add(new DlmsUnimplementedObject(obj.ObjectList[i].LogicalName, obj.ObjectList[i].ClassId, obj.ObjectList[i].Version));
                    }
                }
            }

            objectList = knownObjectList.ToArray();
        }

        /// <summary>
        /// Sends one GET request: a normal request for a single descriptor and a with-list request
        /// otherwise. A confirmed service error raises CONFIRMED_SERVICE_ERROR. When the reply
        /// comes in blocks, each block's raw data is appended to blockList and GET-next requests
        /// follow until the last block; the joined bytes are then parsed into results.
        /// </summary>
        private void doGetRequest(CosemAttributeDecsriptorWithSelection[] attributeDescriptors, out DlmsDataResult[] results, bool parsePartialResponse, DlmsDataParsed nextDataParsed, CancellationToken cancellationToken)
        {
            byte invokeIdAndPriority = DlmsInvokeIdAndPriority.Create(1, !SecuritySettings.Broadcast, true);
            bool withList = attributeDescriptors.Length != 1;
            ByteBuffer data;
            if (withList)
            {
                data = DlmsFrame.Create_GetRequestWithList(invokeIdAndPriority, attributeDescriptors);
                this.showStatus(String.Format(DlmsProtocol.rsSendGetRequestWithList, attributeDescriptors.Length));
            }
            else
            {
                data = DlmsFrame.Create_GetRequestNormal(invokeIdAndPriority, attributeDescriptors[0]);
                this.showStatus(DlmsProtocol.rsSendGetRequestNormal);
            }

            bool lastBlock;
            bool multiBlock = false;
            UInt32 blockNumber;
            ByteBuffer blockList = new ByteBuffer();
            uint expectedBlockNumber = 1;

            try
            {
                do
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    doDlmsCommunication(ref data, false, cancellationToken);

                    String error;
                    if (DlmsFrame.Parse_ConfirmedServiceError(data, out error))
                    {
                        throw new DlmsException(DlmsExceptionKind.CONFIRMED_SERVICE_ERROR, error);
                    }

                    // The loop repeats while Parse_GetResponse returns false, which sets lastBlock
                    // to true and builds a next request. multiBlock latches on the first such
                    // reply, so the closing block is also checked and appended. A reply that
                    // returns true at once is a plain single response, and results come straight
                    // from it.
                    lastBlock = !DlmsFrame.Parse_GetResponse(data, out invokeIdAndPriority, out results, out blockNumber);
                    multiBlock |= lastBlock;
                    if (multiBlock)
                    {
                        this.showStatus(String.Format(DlmsProtocol.rsReceivedDataBlock, blockNumber));
                        if (results[0].DataAccessResult.Value != (byte)DlmsDataAccessResult.Success)
                        {
                            throw new DlmsException(DlmsExceptionKind.DATA_ACCESS_ERROR, DlmsProtocol.rsDataAccessError + ": " + results[0].DataAccessResult.ValueAsString);
                        }

                        // Blocks must arrive numbered 1, 2, 3 and so on. For example, receiving
                        // block 3 when 2 is expected raises COMMUNICATION_FAULT.
                        if (blockNumber != expectedBlockNumber)
                        {
                            throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, String.Format(DlmsProtocol.rsInvalidBlockNumber, expectedBlockNumber, blockNumber));
                        }

                        blockList.Add((results[0].Data as DlmsTypeSimple).ValueAsRawData);

                        if (lastBlock)
                        {
                            invokeIdAndPriority = DlmsInvokeIdAndPriority.Create(1, !SecuritySettings.Broadcast, true);
                            // The next request carries the block number just received.
                            data = DlmsFrame.Create_GetRequestNext(invokeIdAndPriority, blockNumber);
                            ++expectedBlockNumber;
                        }
                    }

                    // Yields the rest of the thread's time slice between exchanges.
                    Thread.Sleep(0);
                }
                while (lastBlock);

                if (blockList.Count > 0)
                {
                    parseBlockGetResponse(blockList, withList, out results);
                }
            }
            catch (ComException)
            {
                // On a communication failure with partial parsing, the blocks collected so far are
                // parsed into results so the caller can store them. A parse error is swallowed and
                // the ComException is raised again.
                if (parsePartialResponse)
                {
                    try
                    {
                        if (blockList.Count > 0)
                        {
                            parseBlockGetResponse(blockList, withList, out results);
                        }
                    }
                    catch (DlmsException) { }
                }
                throw;
            }
        }

        /// <summary>
        /// A with-list response decodes into one result per descriptor, and a normal response
        /// decodes into a single-element array.
        /// </summary>
        private void parseBlockGetResponse(ByteBuffer blockBuffer, bool withList, out DlmsDataResult[] results)
        {
            if (withList)
            {
                DlmsFrame.Parse_GetResponseWithListDataBlocks(blockBuffer, out results);
            }
            else
            {
                results = new DlmsDataResult[1];
                DlmsFrame.Parse_GetResponseNormalDataBlocks(blockBuffer, out results[0]);
            }
        }

        /// <summary>
        /// Stores results into obj by position: the i-th result goes to the i-th descriptor's
        /// attribute, and descriptors beyond the last result are left unchanged. A failed access
        /// sets the attribute to null, and a null result counts as missing. Either case raises
        /// unless ingoreErrors is set; then the message is only reported and the loop goes on.
        /// </summary>
        private void fillAttributeValuesGet(DlmsObject obj, CosemAttributeDecsriptorWithSelection[] attributeDescriptors, DlmsDataResult[] results, bool ingoreErrors = false)
        {
            for (int i = 0; i < attributeDescriptors.Length; ++i)
            {
                if (i >= results.Length)
                {
                    break;
                }

                if (results[i] != null)
                {
                    if (results[i].DataAccessResult.Value == (byte)DlmsDataAccessResult.Success)
                    {
                        obj.SetAttributeValue(attributeDescriptors[i].AttributeDescriptor.AttributeId, results[i].Data);
                    }
                    else
                    {
                        // Cleared first, so no stale value from an earlier read remains, even when
                        // the error is then raised.
                        obj.SetAttributeValue(attributeDescriptors[i].AttributeDescriptor.AttributeId, null);
                        String message = DlmsProtocol.rsDataAccessError + ": " + results[i].DataAccessResult.ValueAsString;
                        if (ingoreErrors)
                        {
                            this.showStatus(message);
                        }
                        else
                        {
                            throw new DlmsException(DlmsExceptionKind.DATA_ACCESS_ERROR, message);
                        }
                    }
                }
                else
                {
                    String message = String.Format("Missing result at position {0}", i);
                    if (ingoreErrors)
                    {
                        this.showStatus(message);
                    }
                    else
                    {
                        throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, message);
                    }
                }
            }
        }

        /// <summary>
        /// The attribute-0 result is a complex value holding the attributes in order, element i
        /// being attribute i + 1. Only the IDs obj supports are stored: with 4 elements and support
        /// for 1, 2 and 4, element 2 (attribute 3) is skipped. A null first result stores nothing,
        /// and a failed access raises.
        /// </summary>
        private void fillAttributeValuesGet0(DlmsObject obj, DlmsDataResult[] results)
        {
            if (results[0] != null)
            {
                sbyte[] supportedAttributeIds = obj.GetAttributeIds();

                if (results[0].DataAccessResult.Value != (byte)DlmsDataAccessResult.Success)
                {
                    throw new DlmsException(DlmsExceptionKind.DATA_ACCESS_ERROR, DlmsProtocol.rsDataAccessError + ": " + results[0].DataAccessResult.ValueAsString);
                }

                DlmsTypeComplex attributes = results[0].Data as DlmsTypeComplex;
                for (int i = 0; i < attributes.Count; ++i)
                {
                    sbyte currAttributeId = (sbyte)(i + 1);
                    if (Array.IndexOf(supportedAttributeIds, currAttributeId) != -1)
                    {
                        obj.SetAttributeValue(currAttributeId, attributes[i]);
                    }
                }
            }
        }

        /// <summary>
        /// LN write. It checks the association, referencing and SET support, then picks the
        /// transfer mode. Block transfer is used when the collection's check returns true, and it
        /// needs the block-transfer conformance bit and no broadcast. Otherwise a single attribute
        /// goes as a normal request, and several go in with-list batches.
        /// </summary>
        private void writeAttributesLN(DlmsObject obj, DlmsAttributeInfo[] attributeInfo, DlmsType[] values, bool broadcast, CancellationToken cancellationToken)
        {
            if (associationCounter == 0)
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsNoAssociationCreated);
            }

            if (currentReferencing != DlmsReferencingType.LOGICAL_NAME)
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsAssociationIsNotLN);
            }

            if (!NegotiatedParameters.ConformanceBlock[DlmsTypeConformanceBlock.INDEX_SET])
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsSetIsNotSupported);
            }

            CosemAttributeDecsriptorWithSelection[] attributeDescriptors = CosemAttributeDecsriptorWithSelection.CreateDescriptors(obj, attributeInfo);
            CosemAttributeValueCollection collection = new CosemAttributeValueCollection(attributeDescriptors, values);

            bool useBlockTransfer = collection.CheckIfDataWillFitIntoOneSetRequest(NegotiatedParameters.MaxPduSize,
                NegotiatedParameters.ConformanceBlock[DlmsTypeConformanceBlock.INDEX_MULTIPLE_REFERENCES], SecuritySettings.EncryptRequest, SecuritySettings.AuthentizeRequest);

            if (useBlockTransfer)
            {
                if (!NegotiatedParameters.ConformanceBlock[DlmsTypeConformanceBlock.INDEX_BLOCK_TRANSFER_WITH_SET_OR_WRITE])
                {
                    throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsBlockTransferIsNotSupported);
                }

                if (broadcast)
                {
                    throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsBlockTransferWithBroadcast);
                }

                collection.ResetCurrentIndex();
                while (collection.CurrentIndex < collection.AttributesCount)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    CosemAttributeValue[] attributes = collection.GetNextAttributesForSetRequestWithDataBlock(NegotiatedParameters.MaxPduSize,
                        NegotiatedParameters.ConformanceBlock[DlmsTypeConformanceBlock.INDEX_MULTIPLE_REFERENCES], SecuritySettings.EncryptRequest, SecuritySettings.AuthentizeRequest);

                    // An empty batch means not even one item fits MaxPduSize. Since the index
                    // would not advance, the loop would never end, so the method raises instead.
                    if (attributes.Length == 0)
                    {
                        throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsMaxPduTooSmallForBlock);
                    }

                    doSetRequestWithBlock(obj, attributes, attributeInfo, cancellationToken);
                }
            }
            else
            {
                if (attributeDescriptors.Length == 1)
                {
                    doSetRequestWithoutBlock(obj, collection.AttributeValues, attributeInfo, broadcast, cancellationToken);
                }
                else
                {
                    collection.ResetCurrentIndex();
                    while (collection.CurrentIndex < collection.AttributesCount)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        CosemAttributeValue[] attributes = collection.GetNextAttributesForSetRequestWithList(NegotiatedParameters.MaxPduSize,
                            NegotiatedParameters.ConformanceBlock[DlmsTypeConformanceBlock.INDEX_MULTIPLE_REFERENCES], SecuritySettings.EncryptRequest, SecuritySettings.AuthentizeRequest);

                        if (attributes.Length == 0)
                        {
                            throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsMaxPduTooSmallForListItem);
                        }

                        // A broadcast gets no reply, so all items must fit into one list request.
                        // For example, with 5 attributes and a first batch of 3, the method throws
                        // before anything is sent.
                        if (broadcast && attributes.Length < collection.AttributesCount)
                        {
                            throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsMultipleListTransferWithBroadcast);
                        }

                        doSetRequestWithoutBlock(obj, attributes, attributeInfo, broadcast, cancellationToken);
                    }
                }
            }
        }

        /// <summary>
        /// Sends each pre-built set block and checks its confirmation; the device must confirm
        /// block i + 1 for the i-th block sent. Per-attribute results are matched to attributeInfo
        /// by a running index across blocks. Any failure raises DATA_ACCESS_ERROR once all of that
        /// block's results have been reported.
        /// </summary>
        private void doSetRequestWithBlock(DlmsObject obj, CosemAttributeValue[] attributes, DlmsAttributeInfo[] attributeInfo, CancellationToken cancellationToken)
        {
            ByteBuffer[] dataBlocks = DlmsFrame.Create_SetDataBlocks((int)NegotiatedParameters.MaxPduSize, attributes, SecuritySettings.EncryptRequest, SecuritySettings.AuthentizeRequest, !SecuritySettings.Broadcast);

            this.showStatus(DlmsProtocol.rsSendSetRequestWithBlockTransfer);
            int listIndex = 0;
            for (int i = 0; i < dataBlocks.Length; ++i)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Copied because doDlmsCommunication works on and replaces the buffer it is given,
                // and dataBlocks has to stay untouched.
                ByteBuffer currData = new ByteBuffer(dataBlocks[i]);
                doDlmsCommunication(ref currData, false, cancellationToken);
                byte invokeIdAndPriority;
                DlmsTypeDataAccessResult[] dataResults;
                UInt32 confirmedBlockNumber;
                DlmsFrame.Parse_SetResponse(currData, out invokeIdAndPriority, out dataResults, out confirmedBlockNumber);

                this.showStatus(String.Format(DlmsProtocol.rsConfirmedDataBlock, confirmedBlockNumber));
                if (confirmedBlockNumber != i + 1)
                {
                    throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, String.Format(DlmsProtocol.rsInvalidBlockNumber, i + 1, confirmedBlockNumber));
                }
                bool error = false;
                for (int j = 0; j < dataResults.Length; ++j)
                {
                    this.showStatus(DlmsProtocol.rsAttribute + " " + attributeInfo[listIndex].ShortDescription + ": " + dataResults[j].ToString());
                    if (dataResults[j].Value != (byte)DlmsDataAccessResult.Success)
                    {
                        error = true;
                    }

                    ++listIndex;
                }

                if (error)
                {
                    throw new DlmsException(DlmsExceptionKind.DATA_ACCESS_ERROR, DlmsProtocol.rsDataAccessError);
                }
            }
        }

        /// <summary>
        /// Sends one SET request, normal or with-list depending on the item count. For a broadcast
        /// the reply is not parsed. Otherwise the results are paired with attributeInfo by
        /// position, all are reported, and any failure raises DATA_ACCESS_ERROR.
        /// </summary>
        private void doSetRequestWithoutBlock(DlmsObject obj, CosemAttributeValue[] attributeValues, DlmsAttributeInfo[] attributeInfo, bool broadcast, CancellationToken cancellationToken)
        {
            byte invokeIdAndPriority = DlmsInvokeIdAndPriority.Create(1, !SecuritySettings.Broadcast, true);
            bool withList = attributeValues.Length != 1;
            ByteBuffer data;
            if (withList)
            {
                data = DlmsFrame.Create_SetRequestWithList(invokeIdAndPriority, attributeValues);
                this.showStatus(String.Format(DlmsProtocol.rsSendSetRequestWithList, attributeValues.Length));
            }
            else
            {
                data = DlmsFrame.Create_SetRequestNormal(invokeIdAndPriority, attributeValues[0].Attribute, attributeValues[0].Value);
                this.showStatus(DlmsProtocol.rsSendSetRequestNormal);
            }

            doDlmsCommunication(ref data, broadcast, cancellationToken);

            if (!broadcast)
            {
                DlmsTypeDataAccessResult[] results;
                UInt32 confirmedBlockNumber;
                DlmsFrame.Parse_SetResponse(data, out invokeIdAndPriority, out results, out confirmedBlockNumber);

                bool error = false;
                for (int i = 0; i < results.Length; ++i)
                {
                    this.showStatus(DlmsProtocol.rsAttribute + " " + attributeInfo[i].ShortDescription + ": " + results[i].ToString());
                    if (results[i].Value != (byte)DlmsDataAccessResult.Success)
                    {
                        error = true;
                    }
                }

                if (error)
                {
                    throw new DlmsException(DlmsExceptionKind.DATA_ACCESS_ERROR, DlmsProtocol.rsDataAccessError);
                }
            }
        }

        /// <summary>
        /// LN actions. It checks the association, referencing and ACTION support, then uses block
        /// transfer when the collection's check returns true, which broadcast does not allow.
        /// Otherwise it sends a normal request for one method or with-list batches for several.
        /// Results from the batches are appended in order.
        /// </summary>
        private void invokeMethodsLN(DlmsObject obj, DlmsMethodInfo[] methodInfo, out DlmsActionResponse[] results, bool broadcast, CancellationToken cancellationToken)
        {
            // Assigned first, so the out value is an empty array when a check throws.
            results = new DlmsActionResponse[0];

            if (associationCounter == 0)
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsNoAssociationCreated);
            }

            if (currentReferencing != DlmsReferencingType.LOGICAL_NAME)
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsAssociationIsNotLN);
            }

            if (!NegotiatedParameters.ConformanceBlock[DlmsTypeConformanceBlock.INDEX_ACTION])
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsActionNotSupported);
            }

            CosemMethodDecsriptorWithParamters[] methodDecriptors = CosemMethodDecsriptorWithParamters.CreateDescriptors(obj, methodInfo);
            CosemMethodDescriptorsCollection collection = new CosemMethodDescriptorsCollection(methodDecriptors);

            bool useBlockTransfer = collection.CheckIfDataWillFitIntoOneActionRequest(NegotiatedParameters.MaxPduSize,
                NegotiatedParameters.ConformanceBlock[DlmsTypeConformanceBlock.INDEX_MULTIPLE_REFERENCES], SecuritySettings.EncryptRequest, SecuritySettings.AuthentizeRequest);
            // The check above moves the collection's index; the batches below start from the first method.
            collection.CurrentIndex = 0;

            if (useBlockTransfer)
            {
                if (broadcast)
                {
                    throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsBlockTransferWithBroadcast);
                }

                List<DlmsActionResponse> methodResults = new List<DlmsActionResponse>();
                int processedCount = 0;
                while (processedCount < collection.MethodDescriptorsCount)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    CosemMethodDecsriptorWithParamters[] methods = collection.GetNextMethodsForActionRequestWithDataBlock(NegotiatedParameters.MaxPduSize,
                        NegotiatedParameters.ConformanceBlock[DlmsTypeConformanceBlock.INDEX_MULTIPLE_REFERENCES], SecuritySettings.EncryptRequest, SecuritySettings.AuthentizeRequest);

                    // An empty batch ends the loop, leaving results at what was gathered so far.
                    if (methods.Length == 0)
                    {
                        break;
                    }

                    doActionRequestWithBlock(obj, methods, methodInfo, out results, cancellationToken);
                    methodResults.AddRange(results);
                    // results is replaced by the running total after each batch, so the caller
                    // sees the responses of all batches together.
                    results = methodResults.ToArray();
                    processedCount += methods.Length;
                }
            }
            else
            {
                if (methodInfo.Length == 1)
                {
                    doActionRequestWithoutBlock(obj, methodDecriptors, methodInfo, out results, broadcast, cancellationToken);
                }
                else
                {
                    List<DlmsActionResponse> methodResults = new List<DlmsActionResponse>();
                    int processedCount = 0;
                    while (processedCount < collection.MethodDescriptorsCount)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        CosemMethodDecsriptorWithParamters[] methods = collection.GetNextMethodsForActionRequestWithList(NegotiatedParameters.MaxPduSize,
                            NegotiatedParameters.ConformanceBlock[DlmsTypeConformanceBlock.INDEX_MULTIPLE_REFERENCES], SecuritySettings.EncryptRequest, SecuritySettings.AuthentizeRequest);

                        // As with writes, a broadcast must fit all methods into one list request.
                        // This check comes before the empty-batch check.
                        if (broadcast && methods.Length < collection.MethodDescriptorsCount)
                        {
                            throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsMultipleListTransferWithBroadcast);
                        }

                        if (methods.Length == 0)
                        {
                            break;
                        }

                        doActionRequestWithoutBlock(obj, methods, methodInfo, out results, broadcast, cancellationToken);
                        methodResults.AddRange(results);
                        results = methodResults.ToArray();
                        processedCount += methods.Length;
                    }
                }
            }
        }

        /// <summary>
        /// Sends one ACTION request and gathers the response, following response blocks with
        /// next-pblock requests as doGetRequest does. For a broadcast nothing is parsed, the loop
        /// runs once and results stays empty. The finally block reports each result against
        /// methodInfo by position and raises DATA_ACCESS_ERROR when any is not success, even after
        /// a parse failure; because results is an out parameter, the caller already holds the array
        /// that was checked.
        /// </summary>
        private void doActionRequestWithoutBlock(DlmsObject obj, CosemMethodDecsriptorWithParamters[] methodDecriptors, DlmsMethodInfo[] methodInfo, out DlmsActionResponse[] results, bool broadcast, CancellationToken cancellationToken)
        {
            byte invokeIdAndPriority = DlmsInvokeIdAndPriority.Create(1, !SecuritySettings.Broadcast, true);
            bool withList = methodDecriptors.Length != 1;
            ByteBuffer data;
            if (withList)
            {
                data = DlmsFrame.Create_ActionRequestWithList(invokeIdAndPriority, methodDecriptors);
                this.showStatus(String.Format(DlmsProtocol.rsSendActionRequestWithList));
            }
            else
            {
                data = DlmsFrame.Create_ActionRequestNormal(invokeIdAndPriority, methodDecriptors[0]);
                this.showStatus(DlmsProtocol.rsSendActionRequestNormal);
            }

            bool lastBlock;
            bool multiBlock = false;
            UInt32 blockNumber;
            ByteBuffer blockList = new ByteBuffer();
            uint expectedBlockNumber = 1;

            results = new DlmsActionResponse[0];
            do
            {
                cancellationToken.ThrowIfCancellationRequested();
                doDlmsCommunication(ref data, broadcast, cancellationToken);

                String error;
                if (DlmsFrame.Parse_ConfirmedServiceError(data, out error))
                {
                    throw new DlmsException(DlmsExceptionKind.CONFIRMED_SERVICE_ERROR, error);
                }

                if (broadcast)
                {
                    lastBlock = false;
                }
                else
                {
                    lastBlock = !DlmsFrame.Parse_ActionResponse(data, out invokeIdAndPriority, out results, out blockNumber);
                    multiBlock |= lastBlock;
                    if (multiBlock)
                    {
                        this.showStatus(String.Format(DlmsProtocol.rsReceivedDataBlock, blockNumber));
                        if (blockNumber != expectedBlockNumber)
                        {
                            throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, String.Format(DlmsProtocol.rsInvalidBlockNumber, expectedBlockNumber, blockNumber));
                        }

                        // Unlike GET, the whole reply buffer of each block is kept, and the joined
                        // buffer is parsed at the end.
                        blockList.Add(data);

                        if (lastBlock)
                        {
                            data = DlmsFrame.Create_ActionRequestNextPblock(invokeIdAndPriority, blockNumber);
                            ++expectedBlockNumber;
                        }
                    }
                }
            }
            while (lastBlock);

            try
            {
                if (blockList.Count > 0)
                {
                    if (withList)
                    {
                        DlmsFrame.Parse_ActionResponseWithListDataBlocks(blockList, out results);
                    }
                    else
                    {
                        results = new DlmsActionResponse[1];
                        DlmsFrame.Parse_ActionResponseNormalDataBlocks(blockList, out results[0]);
                    }
                }
            }
            finally
            {
                bool error = false;
                for (int i = 0; i < results.Length; ++i)
                {
                    this.showStatus(DlmsProtocol.rsMethod + " " + methodInfo[i].ShortDescription + ": " + results[i].ToString());
                    if (results[i].ActionResult.Value != (byte)DlmsDataAccessResult.Success)
                    {
                        error = true;
                    }
                }

                if (error)
                {
                    throw new DlmsException(DlmsExceptionKind.DATA_ACCESS_ERROR, DlmsProtocol.rsDataAccessError);
                }
            }
        }

        /// <summary>
        /// Sends the action as pre-built pblocks. Only the last block's reply carries the action
        /// results, which are reported against methodInfo and checked. results stays null until the
        /// first reply has been parsed.
        /// </summary>
        private void doActionRequestWithBlock(DlmsObject obj, CosemMethodDecsriptorWithParamters[] methodDecriptors, DlmsMethodInfo[] methodInfo, out DlmsActionResponse[] results, CancellationToken cancellationToken)
        {
            ByteBuffer[] dataBlocks = DlmsFrame.Create_ActionDataBlocks((int)NegotiatedParameters.MaxPduSize, methodDecriptors, SecuritySettings.EncryptRequest, SecuritySettings.AuthentizeRequest, !SecuritySettings.Broadcast);

            results = null;
            this.showStatus(DlmsProtocol.rsSendActionRequestWithBlockTransfer);
            int listIndex = 0;
            for (int i = 0; i < dataBlocks.Length; ++i)
            {
                ByteBuffer currData = new ByteBuffer(dataBlocks[i]);
                doDlmsCommunication(ref currData, false, cancellationToken);

                String error;
                if (DlmsFrame.Parse_ConfirmedServiceError(currData, out error))
                {
                    throw new DlmsException(DlmsExceptionKind.CONFIRMED_SERVICE_ERROR, error);
                }

                byte invokeIdAndPriority;
                UInt32 confirmedBlockNumber;
                DlmsFrame.Parse_ActionResponse(currData, out invokeIdAndPriority, out results, out confirmedBlockNumber);

                this.showStatus(String.Format(DlmsProtocol.rsConfirmedDataBlock, confirmedBlockNumber));
                // Every pblock but the last is confirmed by its number; the last is answered with
                // the action results.
                if (i < dataBlocks.Length - 1 && confirmedBlockNumber != i + 1)
                {
                    throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, String.Format(DlmsProtocol.rsInvalidBlockNumber, i + 1, confirmedBlockNumber));
                }
                bool hasError = false;
                for (int j = 0; i == dataBlocks.Length - 1 && j < results.Length; ++j)
                {
                    this.showStatus(DlmsProtocol.rsMethod + " " + methodInfo[listIndex].ShortDescription + ": " + results[j].ToString());
                    if (results[j].ActionResult.Value != (byte)DlmsDataAccessResult.Success)
                    {
                        hasError = true;
                    }

                    ++listIndex;
                }

                if (hasError)
                {
                    throw new DlmsException(DlmsExceptionKind.DATA_ACCESS_ERROR, DlmsProtocol.rsDataAccessError);
                }
            }
        }

        /// <summary>
        /// SN read. It has the same structure as the LN read, but uses READ support and variable
        /// descriptors. Only a ComException triggers the partial fill; a DlmsException is raised
        /// without storing anything from that batch.
        /// </summary>
        private void readAttributesSN(DlmsObject obj, DlmsAttributeInfo[] attributeInfo, DlmsDataParsed nextDataParsed, CancellationToken cancellationToken, bool ignoreDataResultErrors = false, bool parsePartialResponse = false)
        {
            DlmsDataResult[] dataResults = new DlmsDataResult[0];

            if (associationCounter == 0)
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsNoAssociationCreated);
            }

            if (currentReferencing != DlmsReferencingType.SHORT_NAME)
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsAssociationIsNotSN);
            }

            if (!NegotiatedParameters.ConformanceBlock[DlmsTypeConformanceBlock.INDEX_READ])
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsReadIsNotSupported);
            }

            CosemVariableDescriptorWithSelection[] remainingDescriptors = CosemVariableDescriptorWithSelection.CreateDescriptors(obj, attributeInfo);
            while (remainingDescriptors.Length != 0)
            {
                cancellationToken.ThrowIfCancellationRequested();
                CosemVariableDescriptorWithSelection[] variableDescriptors = DlmsFrame.GetNextAttributesForReadRequest(NegotiatedParameters.MaxPduSize, NegotiatedParameters.ConformanceBlock[DlmsTypeConformanceBlock.INDEX_MULTIPLE_REFERENCES], ref remainingDescriptors);
                try
                {
                    doReadRequest(variableDescriptors, out dataResults, parsePartialResponse, nextDataParsed, cancellationToken);
                    fillAttributeValuesRead(obj, variableDescriptors, dataResults, ignoreDataResultErrors);
                }
                catch (ComException)
                {
                    if (parsePartialResponse)
                    {
                        try { fillAttributeValuesRead(obj, variableDescriptors, dataResults, ignoreDataResultErrors); }
                        catch (DlmsException) { };
                    }
                    throw;
                }
            }
        }

        private void readObjectListSN(out DlmsObject[] objectList, DlmsDataParsed nextDataParsed, CancellationToken cancellationToken)
        {
            readObjectListSN(out objectList, null, nextDataParsed, cancellationToken);
        }

        /// <summary>
        /// Reads the object list from the SN association at base name 0xFA00 and builds objects the
        /// same way the LN version does. If that association's own entry has version 2, its access
        /// rights list is read as well. Each supported object's attribute access is then taken from
        /// the rights entry at the same index.
        /// </summary>
        private void readObjectListSN(out DlmsObject[] objectList, ushort[] classIds, DlmsDataParsed nextDataParsed, CancellationToken cancellationToken)
        {
            DlmsTypeLong lnAssociation = new DlmsTypeLong(0xFA00);
            DlmsAssociationSN obj = new DlmsAssociationSN(lnAssociation);

            readAttributesSN(obj, new DlmsAttributeInfo[] {
                new DlmsAttributeInfo(DlmsAssociationSN.OBJECT_LIST_ATTR_ID, obj.GetAttributeName(DlmsAssociationSN.OBJECT_LIST_ATTR_ID))
            }, nextDataParsed, cancellationToken);

            ushort[] supportedClasses = DlmsObject.GetClassIds();
            List<DlmsObject> knownObjectList = new List<DlmsObject>();
            if (obj.ObjectList != null)
            {
                DlmsTypeObjectListElementSN sNameItem = obj.ObjectList.GetElementByShortName(0xFA00);
                if (sNameItem != null && sNameItem.Version.Value == 2)
                {
                    readAttributesSN(obj, new DlmsAttributeInfo[] {
                    new DlmsAttributeInfo(DlmsAssociationSN.ACCESS_RIGHTS_LIST_ATTR_ID, obj.GetAttributeName(DlmsAssociationSN.ACCESS_RIGHTS_LIST_ATTR_ID))
                }, nextDataParsed, cancellationToken);
                }

                for (int i = 0; i < obj.ObjectList.Count; ++i)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if (Array.IndexOf(supportedClasses, obj.ObjectList[i].ClassId.Value) != -1)
                    {
                        DlmsObject dlmsObj = obj.ObjectList[i].CreateObject();
                        if (!dlmsObj.ClassVersionSupported(obj.ObjectList[i].Version.Value))
                        {
                            knownObjectList.Add(new DlmsUnimplementedObject(obj.ObjectList[i].BaseName, obj.ObjectList[i].LogicalName, obj.ObjectList[i].ClassId, obj.ObjectList[i].Version));
                        }
                        else
                        {
                            if (obj.AccessRightsList != null)
                            {
                                dlmsObj.AttributeAccess = obj.AccessRightsList[i].AttributeAccess;
                            }
                            knownObjectList.Add(dlmsObj);
                        }
                    }
                    else
                    {
                        knownObjectList.Add(new DlmsUnimplementedObject(obj.ObjectList[i].BaseName, obj.ObjectList[i].LogicalName, obj.ObjectList[i].ClassId, obj.ObjectList[i].Version));
                    }
                }
            }

            objectList = knownObjectList.ToArray();
        }

        /// <summary>
        /// SN counterpart of doGetRequest. Blocks are joined while Parse_ReadResponse returns
        /// false, each block must report success, and the next request carries the received block
        /// number. The joined data is parsed at the end, and the partial-parse handling on a
        /// ComException matches the GET path.
        /// </summary>
        private void doReadRequest(CosemVariableDescriptorWithSelection[] variables, out DlmsDataResult[] results, bool parsePartialResponse, DlmsDataParsed nextDataParsed, CancellationToken cancellationToken)
        {
            ByteBuffer data = DlmsFrame.Create_ReadRequest(variables);
            this.showStatus(String.Format(DlmsProtocol.rsSendReadRequest, variables.Length));

            bool lastBlock;
            bool multiBlock = false;
            ushort blockNumber;
            ByteBuffer blockList = new ByteBuffer();
            uint expectedBlockNumber = 1;

            try
            {
                do
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    doDlmsCommunication(ref data, false, cancellationToken);

                    lastBlock = !DlmsFrame.Parse_ReadResponse(data, out results, out blockNumber);
                    multiBlock |= lastBlock;
                    if (multiBlock)
                    {
                        if (results[0].DataAccessResult.Value != (byte)DlmsDataAccessResult.Success)
                        {
                            throw new DlmsException(DlmsExceptionKind.DATA_ACCESS_ERROR, DlmsProtocol.rsDataAccessError + ": " + results[0].DataAccessResult.ValueAsString);
                        }

                        blockList.Add((results[0].Data as DlmsTypeSimple).ValueAsRawData);

                        if (lastBlock)
                        {
                            data = DlmsFrame.Create_ReadRequestNext(blockNumber);
                            ++expectedBlockNumber;
                        }
                    }

                    Thread.Sleep(0);
                }
                while (lastBlock);

                if (blockList.Count > 0)
                {
                    DlmsFrame.Parse_ReadResponseDataBlocks(blockList, out results);
                }
            }
            catch (ComException)
            {
                if (parsePartialResponse)
                {
                    try
                    {
                        if (blockList.Count > 0)
                        {
                            DlmsFrame.Parse_ReadResponseDataBlocks(blockList, out results);
                        }
                    }
                    catch (DlmsException) { }
                }
                throw;
            }
        }

        /// <summary>
        /// Stores read results into obj, mapping each variable's short name back to an attribute ID
        /// with GetAttributeId. As with GET, a failed access clears the attribute and raises unless
        /// ignoreDataResultsErrors is set.
        /// </summary>
        public void fillAttributeValuesRead(DlmsObject obj, CosemVariableDescriptorWithSelection[] variables, DlmsDataResult[] results, bool ignoreDataResultsErrors = false)
        {
            for (int i = 0; i < variables.Length; ++i)
            {
                if (i >= results.Length)
                {
                    break;
                }

                sbyte attributeId = obj.GetAttributeId(variables[i].VariableDescriptor.VariableName);
                if (results[i].DataAccessResult.Value == (byte)DlmsDataAccessResult.Success)
                {
                    obj.SetAttributeValue(attributeId, results[i].Data);
                }
                else
                {
                    obj.SetAttributeValue(attributeId, null);
                    String message = DlmsProtocol.rsDataAccessError + ": " + results[i].DataAccessResult.ValueAsString;
                    if (ignoreDataResultsErrors)
                    {
                        this.showStatus(message);
                    }
                    else
                    {
                        throw new DlmsException(DlmsExceptionKind.DATA_ACCESS_ERROR, message);
                    }
                }
            }
        }

        /// <summary>
        /// SN write. It checks the association, SN referencing and WRITE support. Block transfer
        /// sends the whole collection through doWriteRequestWithBlock and needs the block-transfer
        /// bit and no broadcast. Otherwise the variables go in batches sized to MaxPduSize, and an
        /// empty batch raises because nothing fits.
        /// </summary>
        private void writeAttributesSN(DlmsObject obj, DlmsAttributeInfo[] variableInfo, DlmsType[] values, bool broadcast, CancellationToken cancellationToken)
        {
            if (associationCounter == 0)
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsNoAssociationCreated);
            }

            if (currentReferencing != DlmsReferencingType.SHORT_NAME)
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsAssociationIsNotSN);
            }

            if (!NegotiatedParameters.ConformanceBlock[DlmsTypeConformanceBlock.INDEX_WRITE])
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsWriteIsNotSupported);
            }

            CosemVariableDescriptorWithSelection[] variableDescriptors = CosemVariableDescriptorWithSelection.CreateDescriptors(obj, variableInfo);
            CosemVariableValueCollection collection = new CosemVariableValueCollection(variableDescriptors, values);

            bool useBlockTransfer = collection.CheckIfUseBlockTransfer(NegotiatedParameters.MaxPduSize,
                NegotiatedParameters.ConformanceBlock[DlmsTypeConformanceBlock.INDEX_MULTIPLE_REFERENCES], SecuritySettings.EncryptRequest, SecuritySettings.AuthentizeRequest);

            if (useBlockTransfer)
            {
                if (!NegotiatedParameters.ConformanceBlock[DlmsTypeConformanceBlock.INDEX_BLOCK_TRANSFER_WITH_SET_OR_WRITE])
                {
                    throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsBlockTransferIsNotSupported);
                }

                if (broadcast)
                {
                    throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsBlockTransferWithBroadcast);
                }

                doWriteRequestWithBlock(obj, collection.VariableValues, variableInfo, cancellationToken);
            }
            else
            {
                collection.ResetCurrentIndex();
                while (collection.CurrentIndex < collection.VariablesCount)
                {
                    CosemVariableValue[] variables = collection.GetNextVariablesForWriteRequest(NegotiatedParameters.MaxPduSize,
                        NegotiatedParameters.ConformanceBlock[DlmsTypeConformanceBlock.INDEX_MULTIPLE_REFERENCES], SecuritySettings.EncryptRequest, SecuritySettings.AuthentizeRequest);

                    if (variables.Length == 0)
                    {
                        throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, DlmsProtocol.rsMaxPduTooSmallForListItem);
                    }

                    doWriteRequestWithoutBlock(obj, variables, variableInfo, broadcast, cancellationToken);
                }
            }
        }

        /// <summary>
        /// WRITE counterpart of doSetRequestWithBlock: block i must be confirmed as i + 1, and
        /// results map to variableInfo by a running index across blocks.
        /// </summary>
        private void doWriteRequestWithBlock(DlmsObject obj, CosemVariableValue[] variableValues, DlmsAttributeInfo[] variableInfo, CancellationToken cancellationToken)
        {
            ByteBuffer[] dataBlocks = DlmsFrame.Create_WriteDataBlocks((int)NegotiatedParameters.MaxPduSize, variableValues, SecuritySettings.EncryptRequest, SecuritySettings.AuthentizeRequest);

            this.showStatus(DlmsProtocol.rsSendWriteRequestWithBlockTransfer);
            int listIndex = 0;
            for (int i = 0; i < dataBlocks.Length; ++i)
            {
                cancellationToken.ThrowIfCancellationRequested();
                ByteBuffer currData = new ByteBuffer(dataBlocks[i]);
                doDlmsCommunication(ref currData, false, cancellationToken);
                DlmsTypeDataAccessResult[] dataResults;
                ushort confirmedBlockNumber;
                DlmsFrame.Parse_WriteResponse(currData, out dataResults, out confirmedBlockNumber);

                this.showStatus(String.Format(DlmsProtocol.rsConfirmedDataBlock, confirmedBlockNumber));
                if (confirmedBlockNumber != i + 1)
                {
                    throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, String.Format(DlmsProtocol.rsInvalidBlockNumber, i + 1, confirmedBlockNumber));
                }
                bool error = false;
                for (int j = 0; j < dataResults.Length; ++j)
                {
                    this.showStatus(DlmsProtocol.rsAttribute + " " + variableInfo[listIndex].ShortDescription + ": " + dataResults[j].ToString());
                    if (dataResults[j].Value != (byte)DlmsDataAccessResult.Success)
                    {
                        error = true;
                    }

                    ++listIndex;
                }

                if (error)
                {
                    throw new DlmsException(DlmsExceptionKind.DATA_ACCESS_ERROR, DlmsProtocol.rsDataAccessError);
                }
            }
        }

        /// <summary>
        /// Sends one WRITE request for all the given variables. For a broadcast the reply is not
        /// parsed; otherwise each result is reported against variableInfo by position, and any
        /// failure raises.
        /// </summary>
        private void doWriteRequestWithoutBlock(DlmsObject obj, CosemVariableValue[] variableValues, DlmsAttributeInfo[] variableInfo, bool broadcast, CancellationToken cancellationToken)
        {
            ByteBuffer data = DlmsFrame.Create_WriteRequest(variableValues);
            this.showStatus(String.Format(DlmsProtocol.rsSendWriteRequest, variableValues.Length));

            doDlmsCommunication(ref data, broadcast, cancellationToken);

            if (!broadcast)
            {
                DlmsTypeDataAccessResult[] results;
                ushort confirmedBlockNumber;
                DlmsFrame.Parse_WriteResponse(data, out results, out confirmedBlockNumber);

                bool error = false;
                for (int i = 0; i < results.Length; ++i)
                {
                    this.showStatus(DlmsProtocol.rsAttribute + " " + variableInfo[i].ShortDescription + ": " + results[i].ToString());
                    if (results[i].Value != (byte)DlmsDataAccessResult.Success)
                    {
                        error = true;
                    }
                }

                if (error)
                {
                    throw new DlmsException(DlmsExceptionKind.DATA_ACCESS_ERROR, DlmsProtocol.rsDataAccessError);
                }
            }
        }

        /// <summary>
        /// Thread body for background parsing. It runs the parsing method on a fresh snapshot of
        /// the raw data every 100 ms until the method returns true.
        /// </summary>
        private void partialParseResponse(object obj)
        {
            PartialParsingParams pp = obj as PartialParsingParams;
            while (!pp.ParsingMethod(pp.RawData, pp.ParsingInfo))
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Starts a parsing thread over rawData, using the with-list or the normal GET block
        /// parser, and returns the thread to the caller.
        /// </summary>
        private Thread startGetResponseParsingThread(bool withList, ByteBuffer rawData, DlmsDataParsed nextDataParsed)
        {
            Thread thd = new Thread(partialParseResponse);
            if (withList)
            {
                thd.Start(new PartialParsingParams(rawData, DlmsFrame.TryParse_GetResponseWithListDataBlocks, nextDataParsed));
            }
            else
            {
                thd.Start(new PartialParsingParams(rawData, DlmsFrame.TryParse_GetResponseNormalDataBlocks, nextDataParsed));
            }

            return thd;
        }

        /// <summary>
        /// Same as above, for SN read response blocks.
        /// </summary>
        private Thread startReadResponseParsingThread(ByteBuffer rawData, DlmsDataParsed nextDataParsed)
        {
            Thread thd = new Thread(partialParseResponse);
            thd.Start(new PartialParsingParams(rawData, DlmsFrame.TryParse_ReadResponseDataBlocks, nextDataParsed));

            return thd;
        }

        /// <summary>
        /// Completion test handed to Com.WaitFor. It delegates to the frame check of the HDLC,
        /// wrapper or PLC communicator, and returns false for any other communicator type.
        /// </summary>
        private bool dlmsWaitingProc(ByteBuffer data)
        {
            bool retVal = false;
            if (this.Com is Communication.Hdlc.HdlcCommunicator1)
            {
                return (this.Com as Communication.Hdlc.HdlcCommunicator1).HdlcWaitingProc(data);
            }
            else if (this.Com is Communication.Dlms.DlmsWrapperCommunicator)
            {
                return (this.Com as Communication.Dlms.DlmsWrapperCommunicator).WpduWaitingProc(data);
            }
            else if (this.Com is Communication.Plc.PlcWrapperCommunicator)
            {
                return (this.Com as Communication.Plc.PlcWrapperCommunicator).PduWaitingProc(data);
            }

            return retVal;
        }

        /// <summary>
        /// The one path every request takes to the device, and its order matters. The size check
        /// sees the plain APDU, the counter is advanced before protection, and the HDLC prefix is
        /// added after ciphering. On the way back the prefix is removed before extraction.
        /// </summary>
        private void doDlmsCommunication(ref ByteBuffer data, bool broadcast, CancellationToken cancelToken)
        {
            // An outgoing APDU longer than the negotiated maximum is refused before anything is
            // sent; for example, 1100 bytes with MaxPduSize 1024 raise ARGUMENT_ERROR. Before the
            // first association there is no limit.
            if (NegotiatedParameters != null && data.Count > NegotiatedParameters.MaxPduSize)
            {
                throw new DlmsException(DlmsExceptionKind.ARGUMENT_ERROR, String.Format(DlmsProtocol.rsMaxPduSizeOverflow, NegotiatedParameters.MaxPduSize));
            }

            // Every exchange, ciphered or not, advances the counter by one and copies it back into
            // the settings, so the settings hold the last value used.
            dataSecurity.FrameCounter.CounterVaule++;
            dataSecurity.Settings.FrameCounterValue = dataSecurity.FrameCounter.CounterVaule;

            if (useCiphering)
            {
                data = dataSecurity.Protect(data);
            }

            if (this.Com is Communication.Hdlc.HdlcCommunicator1)
            {
                addDlmsCosemAddress(data);
            }

            if (this.Com is SecondLayerCommunicator && ProtocolListener != null)
            {
                ProtocolListener.RegisterCommunicator((this.Com as SecondLayerCommunicator).InnerCommunicator, cancelToken);
            }
            try
            {
                // WaitFor sends the buffer and waits until dlmsWaitingProc accepts the bytes
                // received. Afterwards the code reads the reply from the same buffer.
                this.Com.WaitFor(data, dlmsWaitingProc, cancelToken);
            }
            finally
            {
                // Unregistering in finally means the listener is released from the communicator
                // even after a failure or a cancellation.
                if (this.Com is SecondLayerCommunicator && ProtocolListener != null)
                {
                    ProtocolListener.UnregisterCommunicator((this.Com as SecondLayerCommunicator).InnerCommunicator);
                }
            }

            // A broadcast gets no reply, so prefix removal, extraction and the PLC size check are
            // all skipped.
            if (!broadcast)
            {
                if (this.Com is Communication.Hdlc.HdlcCommunicator1)
                {
                    removeDlmsCosemAddress(data);
                }

                if (useCiphering)
                {
                    data = dataSecurity.Extract(data);
                }

                // Only for PLC is the reply's size checked against MaxPduSize, raising
                // COMMUNICATION_FAULT when the reply is larger.
                if (this.Com is Communication.Plc.PlcWrapperCommunicator &&
                    NegotiatedParameters != null && data.Count > NegotiatedParameters.MaxPduSize)
                {
                    throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, String.Format(DlmsProtocol.rsMaxPduSizeOverflow, NegotiatedParameters.MaxPduSize));
                }
            }
        }

        /// <summary>
        /// Puts the three-byte prefix 0xE6 0xE6 0x00 in front of an outgoing HDLC frame. A null
        /// buffer is left alone.
        /// </summary>
        private void addDlmsCosemAddress(ByteBuffer data)
        {
            if (data != null)
            {
                data.Insert(0, 0xe6);
                data.Insert(1, 0xe6);
                data.Insert(2, 0);
            }
        }

        /// <summary>
        /// Checks and strips the prefix of an HDLC reply, which must begin 0xE6 0xE7 0x00,
        /// differing from the request prefix in the second byte. Fewer than three bytes, or any
        /// other prefix, raise DlmsException.
        /// </summary>
        private void removeDlmsCosemAddress(ByteBuffer data)
        {
            if (data == null || data.Count < 3)
            {
                throw new DlmsException("DlmsProtocol.removeDlmsCosemAddress: Missing DLMS/COSEM address.");
            }
            if (!((data[0] == 0xe6) && (data[1] == 0xe7)) || (data[2] != 0x00))
            {
                throw new DlmsException("DlmsProtocol.removeDlmsCosemAddress: Invalid DLMS/COSEM address.");
            }
            data.RemoveRange(3);
        }

        /// <summary>
        /// Checks the meter certificate from the AARE against the configured CA, both given as raw
        /// certificate bytes. The chain is built with revocation checks off, no online retrieval,
        /// the current local time and the CA added as an extra store. A CA that cannot be loaded
        /// raises GENERAL_ERROR, and a meter certificate or chain that cannot be processed raises
        /// COMMUNICATION_FAULT.
        /// </summary>
        private void checkMeterCertificate(ByteBuffer certificate, ByteBuffer ca)
        {
            try
            {
                using (X509Certificate2 authority = new X509Certificate2((byte[])ca))
                {
                    try
                    {
                        using (X509Certificate2 meterSigningCert = new X509Certificate2((byte[])certificate))
                        {
                            using (X509Chain chain = new X509Chain())
                            {
                                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.ExcludeRoot;
                                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                                chain.ChainPolicy.VerificationTime = DateTime.Now;
                                chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 0, 0);
                                chain.ChainPolicy.ExtraStore.Add(authority);
                                bool isChainBuilt = chain.Build(meterSigningCert);
                                if (!isChainBuilt)
                                {
                                    // Every chain status becomes "information (status)", and all
                                    // of them are joined into the message.
                                    string[] errors = chain.ChainStatus.Select(x => String.Format("{0} ({1})", x.StatusInformation.Trim(), x.Status)).ToArray();
                                    if (errors != null && errors.Length > 0)
                                    {
                                        throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, "DlmsFrame.checkMeterCertificate: " + String.Join(", ", errors));
                                    }

                                    throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, "DlmsFrame.checkMeterCertificate: Unknown errors");
                                }

                                // Building can succeed with an untrusted root under
                                // AllowUnknownCertificateAuthority. This second test therefore
                                // requires the configured CA's own thumbprint to appear among the
                                // chain elements.
                                isChainBuilt = chain.ChainElements
                                    .Cast<X509ChainElement>()
                                    .Any(x => x.Certificate.Thumbprint == authority.Thumbprint);

                                if (!isChainBuilt)
                                {
                                    throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, "DlmsFrame.checkMeterCertificate: Trust chain did not complete to the known authority anchor. Thumbprints did not match.");
                                }
                            }
                        }
                    }
                    catch (System.Security.Cryptography.CryptographicException e)
                    {
                        throw new DlmsException(DlmsExceptionKind.COMMUNICATION_FAULT, "DlmsFrame.checkMeterCertificate: Meter returned invalid certificate. " + e.Message);
                    }
                }
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                throw new DlmsException(DlmsExceptionKind.GENERAL_ERROR, "DlmsFrame.checkMeterCertificate: Invalid root certificate. " + e.Message);
            }
        }

        /// <summary>
        /// Each rs property fetches its text from rm by key on every access. The texts serve as
        /// status lines or as format strings for String.Format.
        /// </summary>
        private static String rsCreatingAssociation
        {
            get { return rm.GetString("CreatingAssociation"); }
        }

        private static String rsCreatingAssociationWithCiphering
        {
            get { return rm.GetString("CreatingAssociationWithCiphering"); }
        }

        private static String rsAssociationSuccessfull
        {
            get { return rm.GetString("AssociationSuccessfull"); }
        }

        private static String rsReadingAttributes
        {
            get { return rm.GetString("ReadingAttributes"); }
        }

        private static String rsReadingAttribute
        {
            get { return rm.GetString("ReadingAttribute"); }
        }

        private static String rsReadingAllAttributes
        {
            get { return rm.GetString("ReadingAllAttributes"); }
        }

        private static String rsReadingValue
        {
            get { return rm.GetString("ReadingValue"); }
        }

        private static String rsReadingValueExtended
        {
            get { return rm.GetString("ReadingValueExtended"); }
        }

        private static String rsReadingTime
        {
            get { return rm.GetString("ReadingTime"); }
        }

        private static String rsReadingDisconnector
        {
            get { return rm.GetString("ReadingDisconnector"); }
        }

        private static String rsReadingObjectList
        {
            get { return rm.GetString("ReadingObjectList"); }
        }

        protected static String rsCommandSuccessfull
        {
            get { return rm.GetString("CommandSuccessfull"); }
        }

        private static String rsGetIsNotSupported
        {
            get { return rm.GetString("GetIsNotSupported"); }
        }

        private static String rsReadIsNotSupported
        {
            get { return rm.GetString("ReadIsNotSupported"); }
        }

        private static String rsGetAttribute0IsNotSupported
        {
            get { return rm.GetString("GetAttribute0IsNotSupported"); }
        }

        private static String rsReceivedDataBlock
        {
            get { return rm.GetString("ReceivedDataBlock"); }
        }

        private static String rsInvalidBlockNumber
        {
            get { return rm.GetString("InvalidBlockNumber"); }
        }

        private static String rsDataAccessError
        {
            get { return rm.GetString("DataAccessError"); }
        }

        private static String rsNoAssociationCreated
        {
            get { return rm.GetString("NoAssociationCreated"); }
        }

        private static String rsSendGetRequestNormal
        {
            get { return rm.GetString("SendGetRequestNormal"); }
        }

        private static String rsSendGetRequestWithList
        {
            get { return rm.GetString("SendGetRequestWithList"); }
        }

        private static String rsDlmsVersionMismatch
        {
            get { return rm.GetString("DlmsVersionMismatch"); }
        }

        private static String rsMaxPduSizeOverflow
        {
            get { return rm.GetString("MaxPduSizeOverflow"); }
        }

        private static String rsAssociationIsNotLN
        {
            get { return rm.GetString("AssociationIsNotLN"); }
        }

        private static String rsAssociationIsNotSN
        {
            get { return rm.GetString("AssociationIsNotSN"); }
        }

        private static String rsAssociation
        {
            get { return rm.GetString("Association"); }
        }

        private static String rsReturnedValue
        {
            get { return rm.GetString("ReturnedValue"); }
        }

        private static String rsReturnedObjects
        {
            get { return rm.GetString("ReturnedObjects"); }
        }

        private static String rsSendReadRequest
        {
            get { return rm.GetString("SendReadRequest"); }
        }

        protected static String rsDLMSDevice
        {
            get { return rm.GetString("DLMSDevice"); }
        }

        private static String rsWritingAttributes
        {
            get { return rm.GetString("WritingAttributes"); }
        }

        private static String rsSetIsNotSupported
        {
            get { return rm.GetString("SetIsNotSupported"); }
        }

        private static String rsSendSetRequestNormal
        {
            get { return rm.GetString("SendSetRequestNormal"); }
        }

        private static String rsSendSetRequestWithList
        {
            get { return rm.GetString("SendSetRequestWithList"); }
        }

        private static String rsConfirmedDataBlock
        {
            get { return rm.GetString("ConfirmedDataBlock"); }
        }

        private static String rsSendSetRequestWithBlockTransfer
        {
            get { return rm.GetString("SendSetRequestWithBlockTransfer"); }
        }

        private static String rsInvokingMethods
        {
            get { return rm.GetString("InvokingMethods"); }
        }

        private static String rsActionNotSupported
        {
            get { return rm.GetString("ActionNotSupported"); }
        }

        private static String rsSendActionRequestWithList
        {
            get { return rm.GetString("SendActionRequestWithList"); }
        }

        private static String rsSendActionRequestNormal
        {
            get { return rm.GetString("SendActionRequestNormal"); }
        }

        private static String rsMethodWithId
        {
            get { return rm.GetString("MethodWithId"); }
        }

        private static String rsSendActionRequestWithBlockTransfer
        {
            get { return rm.GetString("SendActionRequestWithBlockTransfer"); }
        }

        private static String rsReleasingDlmsAppAssociation
        {
            get { return rm.GetString("ReleasingDlmsAppAssociation"); }
        }

        private static String rsReleasingDlmsAppAssociationNotSuccessful
        {
            get { return rm.GetString("ReleasingDlmsAppAssociationNotSuccessful"); }
        }

        private static String rsDlmsComplexValue
        {
            get { return rm.GetString("DlmsComplexValue"); }
        }

        private static String rsReadingProfile
        {
            get { return rm.GetString("ReadingProfile"); }
        }

        private static String rsBufferCount
        {
            get { return rm.GetString("BufferCount"); }
        }

        private static String rsEventNotificationReceived
        {
            get { return rm.GetString("EventNotificationReceived"); }
        }

        private static String rsWriteIsNotSupported
        {
            get { return rm.GetString("WriteIsNotSupported"); }
        }

        private static String rsSendWriteRequest
        {
            get { return rm.GetString("SendWriteRequest"); }
        }

        private static String rsSendWriteRequestWithBlockTransfer
        {
            get { return rm.GetString("SendWriteRequestWithBlockTransfer"); }
        }

        private static String rsBlockTransferIsNotSupported
        {
            get { return rm.GetString("BlockTransferIsNotSupported"); }
        }

        private static String rsMaxPduTooSmallForBlock
        {
            get { return rm.GetString("MaxPduTooSmallForBlock"); }
        }

        private static String rsMaxPduTooSmallForListItem
        {
            get { return rm.GetString("MaxPduTooSmallForListItem"); }
        }

        private static String rsAttribute
        {
            get { return rm.GetString("Attribute"); }
        }

        private static String rsMethod
        {
            get { return rm.GetString("Method"); }
        }

        private static String rsAssociationMustBeLN
        {
            get { return rm.GetString("AssociationMustBeLN"); }
        }

        private static String rsAssociationMustBeSN
        {
            get { return rm.GetString("AssociationMustBeSN"); }
        }

        private static String rsAssociationMustBeWithCiphering
        {
            get { return rm.GetString("AssociationMustBeWithCiphering"); }
        }

        private static String rsAssociationMustBeWithoutCiphering
        {
            get { return rm.GetString("AssociationMustBeWithoutCiphering"); }
        }

        private static String rsDlmsParametersError
        {
            get { return rm.GetString("DlmsParametersError"); }
        }

        private static String rsBlockTransferWithBroadcast
        {
            get { return rm.GetString("BlockTransferWithBroadcast"); }
        }

        private static String rsMultipleListTransferWithBroadcast
        {
            get { return rm.GetString("MultipleListTransferWithBroadcast "); }
        }

        private static String rsWaitingForEventNotification
        {
            get { return rm.GetString("WaitingForEventNotification"); }
        }

        private static String rsStartingFwUpgrade
        {
            get { return rm.GetString("StartingFwUpgrade"); }
        }

        private static String rsForcingToUploadAll
        {
            get { return rm.GetString("ForcingToUploadAll"); }
        }

        private static String rsTryingToContinueUploading
        {
            get { return rm.GetString("TryingToContinueUploading"); }
        }

        private static String rsFirmwareImageSize
        {
            get { return rm.GetString("FirmwareImageSize"); }
        }

        private static String rsImageTransferNotEnabled
        {
            get { return rm.GetString("ImageTransferNotEnabled"); }
        }

        private static String rsUploadBlockSize
        {
            get { return rm.GetString("UploadBlockSize"); }
        }

        private static String rsImageTransferNotInitiated
        {
            get { return rm.GetString("ImageTransferNotInitiated"); }
        }

        private static String rsUploadingFirmware
        {
            get { return rm.GetString("UploadingFirmware"); }
        }

        private static String rsCheckingUpload
        {
            get { return rm.GetString("CheckingUpload"); }
        }

        private static String rsVeryfyingImage
        {
            get { return rm.GetString("VeryfyingImage"); }
        }

        private static String rsUploadingBlock
        {
            get { return rm.GetString("UploadingBlock"); }
        }

        private static String rsImageVerificationFailed
        {
            get { return rm.GetString("ImageVerificationFailed"); }
        }

        private static String rsActivatingFirmware
        {
            get { return rm.GetString("ActivatingFirmware"); }
        }

        private static String rsImageActivationFailed
        {
            get { return rm.GetString("ImageActivationFailed"); }
        }

        private static String rsMasterKeyNotDefined
        {
            get { return rm.GetString("MasterKeyNotDefined"); }
        }

        private static String rsWritingKeys
        {
            get { return rm.GetString("WritingKeys"); }
        }

        private static String rsCreatingKeys
        {
            get { return rm.GetString("CreatingKeys"); }
        }

        private static String rsUnexpectedResponse
        {
            get { return rm.GetString("UnexpectedResponse"); }
        }

        private static String rsEmptyResponse
        {
            get { return rm.GetString("EmptyResponse"); }
        }

        private static String rsKeyMaterialNotFound
        {
            get { return rm.GetString("KeyMaterialNotFound"); }
        }

        private static String rsNoSigningCertificate
        {
            get { return rm.GetString("NoSigningCertificate"); }
        }

        /// <summary>
        /// Resource manager for DlmsProtocol's texts, shared by all the rs properties.
        /// </summary>
        private static ResourceManager rm = new CompactResourceManager(typeof(DlmsProtocol));

        /// <summary>
        /// Partial parser run repeatedly over a snapshot of the raw data. It returns true when
        /// parsing is finished.
        /// </summary>
        public delegate bool PartialParsingMethod(ByteBuffer rawData, DlmsPartialParsingInfo parsingInfo);

        /// <summary>
        /// Bundles the data, the parser and the parsing info handed to a parsing thread. The
        /// parsing info wraps the DlmsDataParsed callback.
        /// </summary>
        public class PartialParsingParams
        {
            private ByteBuffer _RawData;
            private DlmsPartialParsingInfo _ParsingInfo;
            private PartialParsingMethod _ParsingMethod;

            public PartialParsingParams(ByteBuffer rawData, PartialParsingMethod parsingMethod, DlmsDataParsed onDataParsed)
            {
                _RawData = rawData;
                _ParsingMethod = parsingMethod;
                _ParsingInfo = new DlmsPartialParsingInfo(onDataParsed);
            }

            /// <summary>
            /// Returns a copy of the raw data taken while holding a lock on the buffer. If the lock
            /// is not obtained within 100 ms, an empty buffer is returned and the parser gets
            /// nothing on that pass.
            /// </summary>
            public ByteBuffer RawData
            {
                get
                {
                    ByteBuffer data = new ByteBuffer();
                    if (Monitor.TryEnter(_RawData, 100))
                    {
                        try
                        {
                            data = new ByteBuffer(_RawData);
                        }
                        finally
                        {
                            Monitor.Exit(_RawData);
                        }
                    }
                    return data;
                }
            }

            public DlmsPartialParsingInfo ParsingInfo
            {
                get
                {
                    return _ParsingInfo;
                }
            }

            public PartialParsingMethod ParsingMethod
            {
                get
                {
                    return _ParsingMethod;
                }
            }
        }

        /// <summary>
        /// Result of ParseIpEvent: the meter and SAP address from the wrapper, the notification
        /// time and the events profile. The values are fixed at construction.
        /// </summary>
        public class DlmsEventData
        {
            public DlmsEventData(ushort meterAddress, ushort sapAddress, DateTime dt, DlmsProfileGeneric events)
            {
                MeterAddress = meterAddress;
                SapAddress = sapAddress;
                Dt = dt;
                Events = events;
            }

            public UInt16 MeterAddress { get; }
            public UInt16 SapAddress { get; }
            public DateTime Dt { get; }
            public DlmsProfileGeneric Events { get; }
        }

        /// <summary>
        /// Result of ParseIpNotification. It carries the notification's structure instead of a
        /// profile.
        /// </summary>
        public class DlmsNotificationData
        {
            public DlmsNotificationData(ushort meterAddress, ushort sapAddress, DateTime dt, DlmsTypeStructure data)
            {
                MeterAddress = meterAddress;
                SapAddress = sapAddress;
                Dt = dt;
                Data = data;
            }

            public UInt16 MeterAddress { get; }
            public UInt16 SapAddress { get; }
            public DateTime Dt { get; }
            public DlmsTypeStructure Data { get; }
        }

        /// <summary>
        /// Progress sink for TransferImage and its verify and activate steps. SetAllSteps gets the
        /// block count, SetFinishedSteps the number of blocks done, and LogStatus each stage
        /// message.
        /// </summary>
        public interface ITransferImageProgess
        {
            void SetAllSteps(long count);
            void SetFinishedSteps(long count);
            void LogStatus(String message);
        }
    }
}
