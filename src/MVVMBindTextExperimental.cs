/*
 * Fills a text template for a TextMeshProUGUI label from several bindings, where each key in
 * Parameters names a placeholder written {key} in Text. Any binding change rebuilds the whole text
 * from the template.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using VM.MVVM;

namespace VM.MVVM
{
    public class MVVMBindTextExperimental : SerializedMonoBehaviour
    {
        public string Text;

        [SerializeField]
        private Dictionary<string, MVVMBindPureProperty> Parameters = new Dictionary<string, MVVMBindPureProperty>();
        [SerializeField]
        private TextMeshProUGUI TextMeshProUGUI;
        
        private void AddParameter(string key)
        {
            var parameter = new MVVMBindPureProperty(transform);
            Parameters.Add(key, parameter);
        }
        
        private void OnEnable()
        {
            // The handler is attached before parameter.OnEnable, so the initial change that
            // OnEnable may raise already rebuilds the text.
            foreach (var parameter in Parameters.Values)
            {
                parameter.EventViewModelPropertyChanged += OnViewModelPropertyChanged;
                parameter.OnEnable();
            }
        }

        private void OnDisable()
        {
            foreach (var parameter in Parameters.Values)
            {
                parameter.EventViewModelPropertyChanged -= OnViewModelPropertyChanged;
                parameter.OnDisable();
            }
        }

        private void OnViewModelPropertyChanged()
        {
            string newText = Text;
            foreach (var parameter in Parameters)
            {
                // Unresolved bindings leave their placeholder as it is, and a null value removes
                // it because string.Replace deletes matches when the replacement is null. Example:
                // Text "HP {hp}" with hp giving "12" becomes "HP 12".
                if (parameter.Value.TryGetBindingValue(out string value))
                {
                    newText = newText.Replace("{" + parameter.Key +"}", value);
                }
            }

            TextMeshProUGUI.text = newText;
        }
    }
}
