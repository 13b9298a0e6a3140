/*
 * Shows a view-model string in the TextMeshProUGUI on the same object when MVVMBindAbstract
 * reports a change, and raises EventTextChanged whenever it writes.
 */
using System;
using TMPro;
using UnityEngine;
using VM.MVVM;

namespace VM.MVVM
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class MVVMBindTextMeshPro : MVVMBindAbstract
    {
        public event Action EventTextChanged;
        
        private TextMeshProUGUI              TextMeshProUGUI;
        private bool                         WasTextUpdatedAnyTime;
        
        private void Awake()
        {
            TextMeshProUGUI = GetComponent<TextMeshProUGUI>();
        }

        protected override void OnViewModelChanged()
        {
            if (TryGetBindingValue<string>(out string newText))
            {
                // The first update always writes; later updates write only for a null value or a
                // differing text, so EventTextChanged fires only on real changes.
                if (!WasTextUpdatedAnyTime || (newText == null || !newText.Equals(TextMeshProUGUI.text)))
                {
                    TextMeshProUGUI.text = newText;

                    EventTextChanged?.Invoke();

                    WasTextUpdatedAnyTime = true;
                }
            } else
            {
                Debug.LogWarning("VMMVBindTextMeshPro.OnViewModelChanged[" + gameObject.name + "]: TryGetBindingValue failed"); 
            }
        }
    }
}
