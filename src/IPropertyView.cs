/*
 * Generic view contracts: one receives a typed property value, the other a typed view model.
 */
using ModestTree;

namespace VM.MVVM
{
    public interface IPropertyView<T> : IPropertyViewBase {

        void Set(T property);

    }
    public interface IView<T> : IViewBase where T : MVVMViewModel
    {
        void Set(T viewModel);
    }
}
