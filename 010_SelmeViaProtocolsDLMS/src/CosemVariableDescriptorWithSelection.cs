/*
 * Builds short-name variable descriptors, each optionally paired with a selective-access
 * descriptor, and encodes them into a ByteBuffer. CreateDescriptors derives them from an object's
 * attribute list, and Create produces the bytes.
 */
namespace SelmeVia.Protocols.DLMS
{
	public class CosemVariableDescriptorWithSelection
	{
		private DlmsVariableDescriptor _VariableDescriptor;
		private DlmsSelectiveAccessDescriptor _AccessSelection;

		public CosemVariableDescriptorWithSelection(DlmsVariableDescriptor variableDescriptor, DlmsSelectiveAccessDescriptor accessSelection)
		{
			_VariableDescriptor = variableDescriptor;
			_AccessSelection = accessSelection;
		}
		public CosemVariableDescriptorWithSelection(DlmsVariableDescriptor variableDescriptor) : this(variableDescriptor, null)
		{ }

		/// <summary>
		/// Returns one descriptor per entry, in input order, with the short name taken from
		/// obj.GetAttributeVariableName. An empty input gives an empty array.
		/// </summary>
		public static CosemVariableDescriptorWithSelection[] CreateDescriptors(DlmsObject obj, DlmsAttributeInfo[] attributeInfo)
		{
			var ret = new CosemVariableDescriptorWithSelection[attributeInfo.Length];
			for (int x = 0; x < ret.Length; x++)
			{
				var descriptor = new DlmsVariableDescriptor((ushort) obj.GetAttributeVariableName(attributeInfo[x].AttributeID).Value);
				if (attributeInfo[x].SelectiveAccess != null)
				{
					var accessSelect = attributeInfo[x].SelectiveAccess.CreateSelectiveAccessDecriptor();
					ret[x] = new CosemVariableDescriptorWithSelection( descriptor, accessSelect );
				}
				else
					ret[x] = new CosemVariableDescriptorWithSelection( descriptor );
			}
			return ret;
		}

		public DlmsVariableDescriptor VariableDescriptor
		{
			get { return _VariableDescriptor; }
		}
		public DlmsSelectiveAccessDescriptor AccessSelection
		{
			get { return _AccessSelection; }
		}

		/// <summary>
		/// The lead byte is 0x04 with a selection and 0x02 without, followed by the variable
		/// descriptor bytes, then any selection bytes.
		/// </summary>
		public ByteBuffer Create()
		{
			var buffer = new ByteBuffer();
			if (AccessSelection != null)
				buffer.Add((byte) 0x04);
			else
				buffer.Add((byte) 0x02);
			buffer.Add(VariableDescriptor.Create());
			if (AccessSelection != null)
				buffer.Add(AccessSelection.Create());
			return buffer;
		}

		/// <summary>
		/// Each call re-encodes the whole descriptor just to count its bytes.
		/// </summary>
		public int GetSizeInBytes()
		{
			return Create().Count;
		}
	}
}
