using UnityEngine;
using Zenject;

namespace VM
{
	/// <summary>
	/// Registers what the MVVM components inject: the factory, a pool per binding and the tooltip
	/// settings.
	/// </summary>
	public class VMInstaller : MonoInstaller
	{
		[SerializeField]
		private VMFixedTooltipData TooltipData;

		public override void InstallBindings()
		{
			Container.Bind<GenericMonoFactory>().AsSingle();
			Container.Bind(typeof(VMMonoBehaviourPool<>)).AsTransient();
			Container.BindInstance(TooltipData);
		}
	}
}
