/*
 * Defines the attribute types that record nullable reference type annotations. They are declared
 * internal so the project has them even where the target framework does not include them.
 * EmbeddedAttribute lives in Microsoft.CodeAnalysis and the other two in
 * System.Runtime.CompilerServices.
 */
using System;

namespace Microsoft.CodeAnalysis
{
	internal sealed class EmbeddedAttribute : Attribute
	{
	}
}
namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
	internal sealed class NullableAttribute : Attribute
	{
		/// <summary>
		/// Holds one flag per annotated position; the single-byte constructor makes a one-element
		/// array.
		/// </summary>
		public readonly byte[] NullableFlags;

		public NullableAttribute(byte B)
		{
			this.NullableFlags = new byte[]
			{
				B
			};
		}

		public NullableAttribute(byte[] b)
		{
			// Keeps the caller's array itself rather than a copy.
			this.NullableFlags = b;
		}
	}
}
namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Struct | AttributeTargets.Delegate | AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
	internal sealed class NullableContextAttribute : Attribute
	{
		/// <summary>
		/// Holds a single flag for a whole class, method, struct, delegate or interface, matching
		/// the AttributeUsage targets.
		/// </summary>
		public readonly byte Flag;

		public NullableContextAttribute(byte B)
		{
			this.Flag = B;
		}
	}
}
