/*
 * Marks members that bindings may target; OldName keeps a former property name so a stored binding
 * can be matched to the renamed property.
 */
using System;

namespace VM.MVVM
{
    [AttributeUsage(
        AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property |
        AttributeTargets.Interface, Inherited = false)]
    public class MVVMBidingAttribute : Attribute
    {
        public MVVMBidingAttribute()
        {
            OldName = "";
        }
        
        public MVVMBidingAttribute(string oldName)
        {
            OldName = oldName;
        }

        public string OldName { get; private set; }
    }
}
