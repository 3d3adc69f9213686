/*
 * Internal contract that exposes one component-model property descriptor through a read-only
 * property.
 */
using System.ComponentModel;

namespace SysaVo.WinForms.Data.Internal
{
	internal interface IDescriptorProvider
	{
		PropertyDescriptor Descriptor
		{
			get;
		}
	}
}
