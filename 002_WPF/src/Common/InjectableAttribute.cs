using System;

namespace WPF.Common
{
	/// <summary>
	/// Marks a property as a target for values passed to ZalnoroComponent.Inject.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class InjectableAttribute : Attribute
	{
	    public InjectableAttribute()
	    {
	    }
	}
}
