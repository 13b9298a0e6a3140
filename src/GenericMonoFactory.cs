using UnityEngine;
using Zenject;

namespace VM
{
	/// <summary>
	/// Instantiates prefabs through the DI container, so every component of the copy has its
	/// [Inject] fields before its Awake.
	/// </summary>
	public class GenericMonoFactory
	{
		[Inject]
		private DiContainer Container;

		public T Create<T>(T prefab, Transform parent) where T : MonoBehaviour
		{
			return Container.InstantiatePrefabForComponent<T>(prefab, parent);
		}
	}
}
