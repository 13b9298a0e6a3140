/*
 * Adds the typed Set that bindings find by name through reflection.
 */
using UnityEngine;
using VM.MVVM;

namespace VM.MVVM
{
    public abstract class MVVMGenericViewModel<TModel> : MVVMViewModel
    {
        public abstract void Set(TModel model);
    }
}
