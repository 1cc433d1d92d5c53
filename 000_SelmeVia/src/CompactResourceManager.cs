using System;
using System.Resources;

namespace SelmeVia
{
	/// <summary>
	/// Resource manager for the texts of one class: reads the .resx embedded beside the class
	/// that <c>typeof(...)</c> names (its manifest name is the class's full name).
	/// </summary>
	public class CompactResourceManager : ResourceManager
	{
		public CompactResourceManager(Type resourceSource) : base(resourceSource)
		{
		}
	}
}
