/*
 * Simplest typed view model: Set stores the model in a serialized field and raises the change
 * event, and IsModelNotNull reports whether a model is stored.
 */
using UnityEngine;

namespace VM.MVVM
{
    public class MVVMGenericDefaultViewModel<TModel> : MVVMGenericViewModel<TModel>
    {
        [SerializeField] protected TModel Model;

        public override void Set(TModel model)
        {
            Model = model;

            InvokeEventModelViewChanged();
        }

        protected override bool IsModelNotNull()
        {
            return Model != null;
        }
    }
}
