using System.Collections.Generic;
using UnityEngine;

namespace VM.MVVM.Tests
{
	public class Hero
	{
		public string Name;
		public int Level;
		public bool Alive;
		public List<string> Items = new List<string>();
		public int Heals;
	}

	/// <summary>
	/// A view model of the kind the project's users write.
	/// </summary>
	public class HeroViewModel : MVVMGenericDefaultViewModel<Hero>
	{
		[MVVMBiding]
		public string Name => Model.Name;

		[MVVMBiding("Rank")]
		public int Level => Model.Level;

		[MVVMBiding]
		public bool Alive
		{
			get => Model.Alive;
			set => Model.Alive = value;
		}

		[MVVMBiding]
		public List<string> Items => Model.Items;

		public string Unmarked => Model.Name;

		[MVVMBiding("Cure")]
		public void Heal()
		{
			Model.Heals++;
		}
	}

	public class ItemViewModel : MVVMGenericDefaultViewModel<string>
	{
		[MVVMBiding]
		public string Name => Model;
	}
}
