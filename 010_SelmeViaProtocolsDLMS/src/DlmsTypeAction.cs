/*
 * Represents a pair of scripts, one for the over-threshold case and one for the under-threshold
 * case, kept in slots 0 and 1 of a two-element structure. Both non-default constructors chain to
 * the parameterless one, so the slot array exists before they fill it. The converting constructor
 * validates the generic structure and wraps each element in a DlmsTypeScript.
 */
using System;
using System.Xml.Serialization;

namespace SelmeVia.Protocols.DLMS
{
	/// <summary>
	/// DLMS Type Action (IC 12, IC 15), DLMS Blue book 1.0.2.
	/// </summary>
	public class DlmsTypeAction : DlmsTypeStructure
	{
		#region Constructors

		public DlmsTypeAction()
		{
			// The slot array's element type is DlmsTypeStructure. Through array covariance,
			// storing any object that is not assignable to that type fails at run time.
			this.values = new DlmsTypeStructure[2];
		}

		public DlmsTypeAction(DlmsTypeScript actionOverTreshold, DlmsTypeScript actionUnderTreshold)
			: this()
		{
			this.values[0] = actionOverTreshold;
			this.values[1] = actionUnderTreshold;
		}

		public DlmsTypeAction(DlmsTypeStructure source)
			: this()
		{
			if (source == null)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAction: Source is null.");
			if (source.Count != 2)
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAction: Invalid count in items in Source, expecting 2.");
			if (source[0] != null && !(source[0] is DlmsTypeStructure))
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAction: Invalid type of action_over_threshold in Source.");
			this.values[0] = new DlmsTypeScript((DlmsTypeStructure)source[0]);
			if (source[1] != null && !(source[1] is DlmsTypeStructure))
				throw new DlmsException(DlmsExceptionKind.InvalidDataFormat, "DlmsTypeAction: Invalid type of action_under_threshold in Source.");
			this.values[1] = new DlmsTypeScript((DlmsTypeStructure)source[1]);
		}

		#endregion

		#region Properties

		public override string ValueAsString
		{
			get
			{
				// When either script is missing, the text falls back to base.ToString() instead of
				// describing each slot.
				if (ActionOverTreshold == null || ActionUnderTreshold == null)
					return base.ToString();
				return "Over treshold action: " + ActionOverTreshold.ValueAsString + ", Under treshold action: " + ActionUnderTreshold.ToString();
			}
		}

		[XmlIgnore]
		public DlmsTypeScript ActionOverTreshold
		{
			get { return (DlmsTypeScript)this.values[0]; }
			set { this.values[0] = value; }
		}

		[XmlIgnore]
		public DlmsTypeScript ActionUnderTreshold
		{
			get { return (DlmsTypeScript)this.values[1]; }
			set { this.values[1] = value; }
		}

		#endregion
	}
}
