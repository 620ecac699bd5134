/*
 * Marks a public view model method as the handler for one host callback kind. The host component
 * reads it when it scans data contexts.
 */
using System;

namespace WPF.Common
{
	[AttributeUsage(AttributeTargets.Method)]
	public class ZalnoroComponentAttribute : Attribute
	{
		public ZalnoroComponentMethod Implements
		{
			get;
			internal set;
		}

		public ZalnoroComponentAttribute(ZalnoroComponentMethod implement)
		{
			Implements = implement;
		}
	}
}
