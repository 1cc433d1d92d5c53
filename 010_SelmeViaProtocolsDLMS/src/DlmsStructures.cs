/*
 * Builds the request encodings that pair a COSEM attribute descriptor with optional selective
 * access, and a method descriptor with invocation parameters. The static CreateDescriptors
 * factories turn each info entry of a DlmsObject into one descriptor that carries the object's
 * class id and logical name. Create writes the descriptor bytes, then a DlmsTypeBoolean presence
 * flag, then the optional part only when that flag is true. GetSizeInBytes runs Create again and
 * counts the bytes.
 */
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using SelmeVia.Protocols;

namespace SelmeVia.Protocols.DLMS
{
	#region Descriptors

	public class CosemAttributeDecsriptorWithSelection
	{
		private DlmsAttributeDescriptor _AttributeDescriptor;
		private DlmsSelectiveAccessDescriptor _AccessSelection;

		public CosemAttributeDecsriptorWithSelection(
			DlmsAttributeDescriptor attributeDescriptor,
			DlmsSelectiveAccessDescriptor accessSelectionParams)
		{
			_AttributeDescriptor = attributeDescriptor;
			_AccessSelection = accessSelectionParams;
		}

		public CosemAttributeDecsriptorWithSelection(
			DlmsAttributeDescriptor attributeDescriptor)
		: this(attributeDescriptor, null)
		{
		}

		/// <summary>
		/// The result has exactly one entry per attributeInfo element, in the same order, and an
		/// empty input gives an empty array. Selective access is converted only when present;
		/// otherwise the selection stays null.
		/// </summary>
		public static CosemAttributeDecsriptorWithSelection[] CreateDescriptors(DlmsObject obj, DlmsAttributeInfo[] attributeInfo)
		{
			var res = new CosemAttributeDecsriptorWithSelection[attributeInfo.Length];

			for (var idx = 0; idx < res.Length; idx++)
			{
				var attrDesc = new DlmsAttributeDescriptor(obj.ClassId, obj.LogicalName, attributeInfo[idx].AttributeID);

				if (attributeInfo[idx].SelectiveAccess != null)
				{
					var accessSelectionParams = attributeInfo[idx].SelectiveAccess.CreateSelectiveAccessDecriptor();
					res[idx] = new CosemAttributeDecsriptorWithSelection(attrDesc, accessSelectionParams);
				}
				else
					res[idx] = new CosemAttributeDecsriptorWithSelection(attrDesc);
			}

			return res;
		}

		/// <summary>
		/// Builds a descriptor for attribute id 0 of obj, with no access selection.
		/// </summary>
		public static CosemAttributeDecsriptorWithSelection CreateAttribute0Descriptor(DlmsObject obj)
		{
			var attrDesc = new DlmsAttributeDescriptor(obj.ClassId, obj.LogicalName, 0);
			return new CosemAttributeDecsriptorWithSelection(attrDesc);
		}

		public DlmsAttributeDescriptor AttributeDescriptor => _AttributeDescriptor;

		public DlmsSelectiveAccessDescriptor AccessSelection => _AccessSelection;

		public ByteBuffer Create()
		{
			var buff = new ByteBuffer();

			buff.Add(AttributeDescriptor.Create());

			// This flag writes the presence byte and also decides whether the selection follows,
			// so the byte and the payload always agree.
			var hasAccessSelection = new DlmsTypeBoolean(AccessSelection != null);
			buff.Add(hasAccessSelection.ValueAsRawData);

			if (hasAccessSelection.Value)
				buff.Add(AccessSelection.Create());

			return buff;
		}

		/// <summary>
		/// The size comes from a full encode, so each call allocates and fills a new buffer.
		/// </summary>
		public int GetSizeInBytes()
		{
			return Create().Count;
		}
	}

	public class CosemMethodDecsriptorWithParamters
	{
		private CosemMethodDescriptor _MethodDescriptor;
		private DlmsType _MethodInvocationParameters;

		public CosemMethodDecsriptorWithParamters(
			CosemMethodDescriptor methodDescriptor,
			DlmsType methodInvocationParameters)
		{
			// Because null is rejected here and the field is set only in constructors, the
			// presence flag in Create is always true for this class.
			if (methodInvocationParameters == null)
				throw new DlmsException(
					DlmsExceptionKind.InvalidRequest,
					"CosemMethodDecsriptorWithParamters: methodInvocationParameters is null.");

			_MethodDescriptor = methodDescriptor;
			_MethodInvocationParameters = methodInvocationParameters;
		}

		/// <summary>
		/// With no parameters, a DlmsTypeNull is used, so a tagged null value is still encoded
		/// after the flag.
		/// </summary>
		public CosemMethodDecsriptorWithParamters(
			CosemMethodDescriptor methodDescriptor)
		: this(methodDescriptor, new DlmsTypeNull())
		{
		}

		/// <summary>
		/// Same mapping as the attribute factory: one descriptor per methodInfo entry, in input
		/// order.
		/// </summary>
		public static CosemMethodDecsriptorWithParamters[] CreateDescriptors(DlmsObject obj, DlmsMethodInfo[] methodInfo)
		{
			var res = new CosemMethodDecsriptorWithParamters[methodInfo.Length];

			for (var idx = 0; idx < res.Length; idx++)
			{
				var methodDesc = new CosemMethodDescriptor(obj.ClassId, obj.LogicalName, methodInfo[idx].MethodId);
				if (methodInfo[idx].InvocationParameters != null)
					res[idx] = new CosemMethodDecsriptorWithParamters(methodDesc, methodInfo[idx].InvocationParameters);
				else
					res[idx] = new CosemMethodDecsriptorWithParamters(methodDesc);
			}

			return res;
		}

		public CosemMethodDescriptor MethodDescriptor => _MethodDescriptor;

		public DlmsType MethodInvocationParameters => _MethodInvocationParameters;

		public ByteBuffer Create()
		{
			var buff = new ByteBuffer();

			buff.Add(MethodDescriptor.Create());
			var hasInvocationParams = new DlmsTypeBoolean(MethodInvocationParameters != null);
			buff.Add(hasInvocationParams.ValueAsRawData);

			if (hasInvocationParams.Value)
				buff.Add(DlmsFrame.CreateRawDataWithTag(MethodInvocationParameters));

			return buff;
		}

		public int GetSizeInBytes()
		{
			return Create().Count;
		}
	}
	#endregion
}
