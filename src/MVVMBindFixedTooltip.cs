using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using System;
using UnityEngine.UI;

namespace VM.MVVM
{
	/// <summary>
	/// Tooltip whose content is a pooled prefab. The bound property value is pushed into the
	/// content's MVVMViewModelWrapper.
	/// </summary>
	public class MVVMBindFixedTooltip : MVVMBindAbstract, IPointerEnterHandler, IPointerExitHandler, IFixedTooltip
	{
		private bool _AllowShow = true;

		public event Action OnShow;
		public event Action OnHide;

		[SerializeField]
		private VMFixedTooltipContent ContentPrefab = null;

		[SerializeField]
		private RectTransform TargetRectTransform;
		public ETooltipOrientation Orientation;
		private ETooltipOrientation CorrectedOrientation;
		public bool TooltipIsNestable = true;

		private Canvas _Canvas;
		private RectTransform _RectTransform;
		private RectTransform _CanvasRectTransform;

		private float HorizontalOffset = 0;
		private float VerticalOffset = 0;

		public bool AllowShow
		{
			get { return _AllowShow; }
			set { _AllowShow = value; }
		}


		// Read-only status - Is tooltip shown?
		public bool IsShown
		{
			get { return Shown; }
		}

		protected bool Shown = false;
		protected bool ToHide = false;
		protected bool ToShow = false;
		protected bool MarkedToAssertOrientation = false;
		protected VMFixedTooltipView RuntimeTooltip;
		protected VMFixedTooltipContent RuntimeContent;

		[SerializeField, TextArea]
		protected string Text;

		[Inject]
		private VMFixedTooltipData TooltipData;

		private GenericMonoFactory Factory
		{
			get { return Controller.Factory; }
		}

		// Nestable tooltips can contain other tooltip in same prefab.
		// Should only be True for HUBTooltips.
		public bool IsNestable
		{
			get
			{
				return TooltipIsNestable && TooltipData && TooltipData.EnableTooltipNesting;
			}
		}

		/// <summary>
		/// Creating content refreshes it at once, so a tooltip shown before any change still
		/// carries the current bound value.
		/// </summary>
		public VMFixedTooltipContent Content()
		{
			// Lazy Constructor for Content
			if (RuntimeContent == null)
			{
				RuntimeContent = Factory.Create<VMFixedTooltipContent>(ContentPrefab, Controller.TooltipContentRoot);
				OnViewModelChanged();

			}

			return RuntimeContent;
		}

		public T Content<T>() where T : VMFixedTooltipContent
		{
			return Content().ContentOfType<T>();
		}

		private VMFixedTooltip ParentTooltipInternal;

		protected VMFixedTooltipController Controller
		{
			get
			{
				if (!RuntimeController)
				{
					RuntimeController = VMFixedTooltipController.Get();
				}

				return RuntimeController;
			}
		}

		VMFixedTooltipController RuntimeController;

		//Visual element holding the content.
		public VMFixedTooltipView Tooltip
		{
			get
			{
				// Nestable tooltips get their own view instance. Other tooltips share the
				// controller's single basic view.
				if (!RuntimeTooltip)
				{
					if (IsNestable)
					{
						RuntimeTooltip = Factory.Create<VMNestableTooltipView>(Controller.NestableTooltipView, Controller.NestableTooltipRoot);
					}
					else
					{
						RuntimeTooltip = Controller.BasicTooltipView;
					}
				}

				return RuntimeTooltip;
			}
		}

		public VMFixedTooltip ParentTooltip
		{
			get
			{
				if (!ParentTooltipInternal && transform.parent)
				{
					ParentTooltipInternal = transform.parent.GetComponent<VMFixedTooltip>();
				}
				return ParentTooltipInternal;
			}
		}

		public virtual void ShowTooltip()
		{
			if (!AllowShow)
				return;

			// A special tooltip is already in place. (Used for dragging items, etc)
			if (Controller.ShowingSpecialTooltip())
			{
				return;
			}
			
			// Update re-checks the orientation on the next frame, after layout has settled.
			MarkedToAssertOrientation = true;
			SetupContent();
			
			RectTransform tooltipRectTransform = null;
			// With no RectTransform at all, the tooltip follows the cursor instead of being
			// anchored.
			if (TargetRectTransform != null)
			{
				tooltipRectTransform = TargetRectTransform;
			}
			else
			{
				tooltipRectTransform = GetComponent<RectTransform>();
			}
			// Default tooltip
			if (tooltipRectTransform)
			{
				SetVerticalOffset(0);
				Controller.ShowTooltip(Tooltip, tooltipRectTransform);

				//Preselect a tooltip orientation if the tooltip itself requested that a specific orientation is used.
				//Else default to which orientation is specified in the inspector
				CorrectedOrientation = Controller.FavorToolitpDisplayOnTop ? ETooltipOrientation.TOP : Orientation;
				// Force refresh positions, or tooltip will jump from 0,0 on the first display,
				// and sometimes display of center of screen
				LayoutRebuilder.ForceRebuildLayoutImmediate(Tooltip.LayoutElement.transform as RectTransform);

				// Validate, if the orientation are "valid".
				if (!Controller.ValidateTooltipTopOrBottomOrientation(Tooltip, this, ETooltipOrientation.TOP))
				{
					CorrectedOrientation = ETooltipOrientation.BOTTOM;
					if (!Controller.ValidateTooltipTopOrBottomOrientation(Tooltip, this, ETooltipOrientation.BOTTOM))
					{
						// Resort to the inspector defined orientation, if none of them are valid
						CorrectedOrientation = Orientation;
					}
				}

				Controller.CalculateAndSetHorizontalOffset(Tooltip.transform.position, Tooltip.RectTransform, this);

				//Move the tooltip up and down if there's room for it. We only do this when we know that the vertical orientation is not top or bottom:
				if ((CorrectedOrientation != ETooltipOrientation.TOP) && (CorrectedOrientation != ETooltipOrientation.BOTTOM))
					Controller.CalculateAndSetVerticalOffset(Tooltip.transform.position, Tooltip.RectTransform, this);

				Controller.SetTooltipOrientation(Tooltip, CorrectedOrientation, this);
			}
			// Cursor Tooltip
			else
			{
				Controller.ShowCursorTooltip();
				CorrectedOrientation = Orientation;
				Controller.SetTooltipOrientation(Tooltip, Orientation, this);
			}

			Shown = true;

			OnShow?.Invoke();
		}

		public virtual void HideTooltip()
		{
			// Must match the branch ShowTooltip took. Cursor tooltips are hidden as the custom
			// special tooltip.
			if (TargetRectTransform != null || GetComponent<RectTransform>())
			{
				Controller.HideTooltip(Tooltip);
			}
			else
			{
				Controller.HideSpecialTooltip(ETooltipType.CUSTOM);
			}

			Shown = false;

			OnHide?.Invoke();
		}

		// Only tries to hide tooltip if a special tooltip is not active.
		public virtual void TryHideTooltip()
		{
			if (Controller.ShowingSpecialTooltip())
			{
				return;
			}

			HideTooltip();
		}

		public virtual void SetupContent()
		{
			//// If the tooltip is using content from another holder - Remove it.
			Tooltip.RemoveContent();

			// If the content is not handled - try to set the text.
			if (!Content().Handled)
			{
				Content().SetText(Text);
			}

			// Didn't get a content to hold, so mark it for removal.
			if (RuntimeContent == null)
			{
				Tooltip.MarkToRemoveContent();
				return;
			}

			Tooltip.InsertContent(RuntimeContent);
		}

		public void SetText(string text)
		{
			Text = text;
		}

		public void SetTextInGame()
		{
			Content().SetText(Text);
		}

		public void SetContentPrefab(VMFixedTooltipContent prefab)
		{
			ContentPrefab = prefab;
		}
		/// <summary>
		/// Removing before adding keeps each delegate from being subscribed more than once across
		/// repeated calls.
		/// </summary>
		public void SetActions(Action onShowAction, Action onHideAction)
		{
			if (onShowAction != null)
			{
				OnShow -= onShowAction;
				OnShow += onShowAction;
			}

			if (onHideAction != null)
			{
				OnHide -= onHideAction;
				OnHide += onHideAction;
			}
		}

		/// <summary>
		/// Showing is deferred to LateUpdate, so it happens after this frame's pointer-exit
		/// handling.
		/// </summary>
		public void OnPointerEnter(PointerEventData eventData)
		{
			ToShow = true;
		}

		public void Hide()
		{
			TryHideTooltip();

			// Leaving a nested tooltip shows its parent tooltip again.
			if (ParentTooltip)
			{
				ParentTooltip.ShowTooltip(null);
			}
		}

		public void OnPointerExit(PointerEventData a)
		{
			Hide();
		}

		/// <summary>
		/// Hides here so a disabled owner does not leave its tooltip on screen.
		/// </summary>
		protected override void OnDisabled()
		{
			base.OnDisabled();
			if (Shown)
			{
				Hide();
			}
		}

		private void LateUpdate()
		{
			// A pending show clears any pending hide, so show wins when both are set in the same
			// frame.
			if (ToShow)
			{
				ToHide = false;
				ToShow = false;
				ShowTooltip();
			}

			if (ToHide)
			{
				Hide();
				ToHide = false;
			}
		}

		private void Update()
		{
			// Check and set according to what the tooltip orientation should be at this point.
			if (MarkedToAssertOrientation)
			{
				AssertTooltipOrientation();
			}
		}

		private void AssertTooltipOrientation()
		{
			MarkedToAssertOrientation = false;

			if (Shown)
			{
				// Set correct tooltip orientation if it was wrong
				Controller.CalculateAndSetHorizontalOffset(Tooltip.transform.position, Tooltip.RectTransform, this);
				if ((CorrectedOrientation != ETooltipOrientation.TOP) && (CorrectedOrientation != ETooltipOrientation.BOTTOM))
					Controller.CalculateAndSetVerticalOffset(Tooltip.transform.position, Tooltip.RectTransform, this);
				Controller.SetTooltipOrientation(Tooltip, CorrectedOrientation, this);
			}
		}

		protected override void OnViewModelChanged()
		{
			// Does nothing until content exists. Content() calls this again right after creating
			// it.
			if (RuntimeContent == null)
				return;
			
			object value = ViewModelPropertyInfo.GetValue(ViewModel);
			// The content prefab must carry an MVVMViewModelWrapper. A value that is not an
			// MVVMViewModel is passed as null.
			RuntimeContent.GetComponent<MVVMViewModelWrapper>().Set(value as MVVMViewModel);
		}
		
/// IFixedTooltip - BEGIN

		public MVVMBindFixedTooltip SetTooltipVisibility(bool show) { AllowShow = show; return this; }

		/// <summary>
		/// Edits the stored text only. The shown content updates on the next SetupContent or
		/// SetTextInGame.
		/// </summary>
		public MVVMBindFixedTooltip ReplaceText(string oldValue, string newValue) { Text = Text.Replace(oldValue, newValue); return this; }

		public RectTransform RectTransform
		{
			get
			{
				if (_RectTransform)
				{
					return _RectTransform;
				}
				_RectTransform = gameObject.GetComponent<RectTransform>();
				return _RectTransform;
			}
		}

		public Canvas Canvas
		{
			get
			{
				if (_Canvas)
				{
					return _Canvas;
				}
				_Canvas = FindParentCanvas(transform);
				return _Canvas;
			}
		}

		public RectTransform CanvasRectTransform
		{
			get
			{
				if (_CanvasRectTransform)
				{
					return _CanvasRectTransform;
				}
				_CanvasRectTransform = Canvas.GetComponent<RectTransform>();
				return _CanvasRectTransform;
			}
		}

		public void SetHorizontalOffset(float horizontalOffset)
		{
			this.HorizontalOffset = horizontalOffset;
		}
		public float GetHorizontalOffset()
		{
			return HorizontalOffset;
		}
		public void SetVerticalOffset(float verticalOffset)
		{
			this.VerticalOffset = verticalOffset;
		}
		public float GetVerticalOffset()
		{
			return VerticalOffset;
		}

		/// <summary>
		/// Finds the nearest ancestor that is a root canvas.
		/// </summary>
		Canvas FindParentCanvas(Transform targetTransform)
		{
			while (true)
			{
				var canvas = targetTransform.GetComponent<Canvas>();
				if (canvas && canvas.isRootCanvas)
				{
					return canvas;
				}
				if (!targetTransform.parent)
				{
					return null;
				}
				targetTransform = targetTransform.parent;
			}
		}

/// IFixedTooltip - END
	}
}
