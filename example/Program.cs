using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using VM;
using VM.MVVM;
using Zenject;

namespace Example
{
	public class Shop
	{
		public string Title;
		public List<string> Goods;
	}

	public class ShopViewModel : MVVMGenericDefaultViewModel<Shop>
	{
		[MVVMBiding]
		public string Title => Model.Title;

		[MVVMBiding]
		public List<string> Goods => Model.Goods;
	}

	public class GoodViewModel : MVVMGenericDefaultViewModel<string>
	{
		[MVVMBiding]
		public string Name => Model;
	}

	/// <summary>
	/// Does the host's part: builds in code the scene an editor would hold, plays it, sets a model
	/// twice and prints what the views show.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			StandInHost.Play();
			var scene = new GameObject("Scene");
			scene.SetActive(false);

			var context = Child("SceneContext", scene.transform);
			var installer = context.AddComponent<VMInstaller>();
			context.AddComponent<SceneContext>().Installers = new MonoInstaller[] { installer };

			var canvas = Child("Canvas", scene.transform, typeof(Canvas));
			var shop = Child("Shop", canvas.transform).AddComponent<ShopViewModel>();

			var title = Child("Title", shop.transform, typeof(TextMeshProUGUI)).AddComponent<MVVMBindTextMeshPro>();
			title.Source = Choose(title.GetViewModelProperties(), "Shop/Title");

			// The element prefab lies outside the scene, as an asset does.
			var goodPrefab = new GameObject("Good", typeof(RectTransform));
			goodPrefab.SetActive(false);
			var good = goodPrefab.AddComponent<GoodViewModel>();
			var goodName = Child("Name", goodPrefab.transform, typeof(TextMeshProUGUI)).AddComponent<MVVMBindTextMeshPro>();
			goodName.Source = Choose(goodName.GetViewModelProperties(), "Good/Name");

			var goodsObject = Child("Goods", shop.transform);
			var goods = goodsObject.AddComponent<MVVMBindCollection>();
			goods.Source = Choose(goods.GetViewModelProperties(), "Shop/Goods");
			SetSerialized(goods, "ElementPrefab", good);
			SetSerialized(goods, "InstantiateTransform", goodsObject.transform);

			scene.SetActive(true);

			shop.Set(new Shop { Title = "Bakery", Goods = new List<string> { "bread", "bun", "pie" } });
			Print(title, goods);
			shop.Set(new Shop { Title = "Dairy", Goods = new List<string> { "milk", "cheese" } });
			Print(title, goods);
		}

		private static GameObject Child(string name, Transform parent, params Type[] components)
		{
			var gameObject = new GameObject(name, components.Append(typeof(RectTransform)).ToArray());
			gameObject.transform.SetParent(parent);
			return gameObject;
		}

		/// <summary>
		/// Picks an entry of a binding's inspector dropdown, as a person does in the editor.
		/// </summary>
		private static Tuple<Component, string> Choose(System.Collections.IEnumerable dropdown, string text)
		{
			return (Tuple<Component, string>)dropdown.Cast<ValueDropdownItem>().First(item => item.Text == text).Value;
		}

		/// <summary>
		/// Sets a serialized private field the way the engine's loader does.
		/// </summary>
		private static void SetSerialized(object target, string field, object value)
		{
			target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
		}

		private static void Print(MVVMBindTextMeshPro title, MVVMBindCollection goods)
		{
			var names = goods.InstantiatedRectTransforms.Select(element => element.GetComponentsInChildren<TextMeshProUGUI>()[0].text);
			Console.WriteLine($"Title: {title.GetComponent<TextMeshProUGUI>().text}; goods: {string.Join(", ", names)}");
		}
	}
}
