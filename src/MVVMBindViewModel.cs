/*
 * Forwards the bound property's value to a public Set method on ViewModelToBind at each change; if
 * there is no such method, nothing happens.
 */
using UnityEngine;

namespace VM.MVVM
{
    public class MVVMBindViewModel : MVVMBindAbstract
    {
        [SerializeField] private MVVMViewModel ViewModelToBind;
        
        protected override void OnViewModelChanged()
        {
            var value = ViewModelPropertyInfo.GetValue(ViewModel);
            ViewModelToBind.GetType().GetMethod("Set")?.Invoke(ViewModelToBind, new[] {value});
        }
    }
}
