/*
 * Fills a fixed tooltip's descriptive content from a tooltip description asset and the bound view
 * model. Refresh is lazy: while the tooltip is hidden it only subscribes ForceRefresh to the
 * tooltip's before-show event, so the work happens when the tooltip is about to appear. A real
 * refresh first copies view model property values into I2 global localization parameters, then
 * reads the description's four texts, whose literal getters apply those parameters, and sets up
 * the content. Last, it calls each direct-set method on the content by reflection with a view
 * model property value.
 */
using System.Reflection;
using I2.Loc;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;

namespace VM.MVVM {
    public class MVVMBindTooltipDescription : MVVMBindAbstract {


        [SerializeField, Required] VMFixedTooltip FixedTooltip;
        [SerializeField, Required] MVVMTooltipDescription TooltipDescription;


        /// <summary>
        /// Only properties whose type can hold the description's wrapping type are bindable; with
        /// no description assigned, nothing is.
        /// </summary>
        protected override bool CheckPropertyCondition(PropertyInfo propertyInfo) {
            if (TooltipDescription == null) {
                return false;
            }
            return propertyInfo.PropertyType.IsAssignableFrom(TooltipDescription.WrappingType);
        }

        protected override void OnViewModelChanged() {
            Refresh();
        }

        void ForceRefresh() {
            Refresh(true);
        }

        /// <summary>
        /// With no view model bound, refresh still runs so the description's texts are set up
        /// without parameter values.
        /// </summary>
        protected override void OnEnabled() {
            base.OnEnabled();
            if(!ViewModel) {
                Refresh();
            }
        }

        void Refresh(bool forceRefresh = false) {
            if(FixedTooltip == null) {
               Debug.LogError(this?.ToString() + " OnViewModelChanged() - FixedTooltip == null in " + ViewModel?.ToString());
               return;
            }
            // Removing before any add keeps at most one ForceRefresh subscription, however many
            // refreshes happen while the tooltip is hidden.
            FixedTooltip.EventBeforeShow -= ForceRefresh;
            // A hidden tooltip defers the work; ForceRefresh passes true and so skips this branch
            // when the tooltip is about to show.
            if (!forceRefresh && !FixedTooltip.IsShown) {
                FixedTooltip.EventBeforeShow += ForceRefresh;
                return;
            }
            if(TooltipDescription == null) {
               Debug.LogError(this?.ToString() + " OnViewModelChanged() - TooltipDescription == null in " + ViewModel?.ToString());
                return;
            }
            // Parameters must be set before the text getters below run, because the literal
            // getters apply the global localization parameters.
            UpdateI2Params();
            FixedTooltip.Content<VMDescriptiveTooltipContent>().Setup(
                GetText(TooltipDescription.Title),
                GetText(TooltipDescription.AdditionalInfo),
                GetText(TooltipDescription.Header),
                GetText(TooltipDescription.Description)
                );

            // Each direct set calls a named content method by reflection, passing the named view
            // model property value, or null when the property or the view model is missing.
            foreach (var directSet in TooltipDescription.DirectSets) {
                var method = directSet.ContentType.GetMethod(directSet.GetSetMethodName());
                if(method != null) {
                    method.Invoke(FixedTooltip.Content(), new object[]{ ViewModel?.GetType().GetProperty(directSet.GetPropertyName())?.GetValue(ViewModel) });
                }
            }
        }
        
        string GetText(string text) {
            return text;
        }

        void UpdateI2Params() {
            if(TooltipDescription.Parameters == null) {
               Debug.LogError(this?.ToString() + " UpdateI2Params() - TooltipDescription.Parameters == null in " + ViewModel?.ToString());
                return;
            }
            // Without a view model there are no values to read, so the global parameters keep
            // whatever they held before.
            if(!ViewModel) {
               return;
            }

            var type = ViewModel.GetType();
            foreach (var param in TooltipDescription.Parameters) {
                // The key is the I2 parameter name and the value names the view model property to
                // read; for example key "count" mapped to property "Amount" sets count to Amount's
                // ToString.
                var name = param.Value.GetName();
                var propertyInfo = type.GetProperty(name);
                if(propertyInfo == null) {
                    Debug.LogError(this?.ToString() + " UpdateI2Params() - No Property [" + name + "] in " + ViewModel?.ToString());
                    continue;
                }
                // A null property value gives a null string for that parameter rather than
                // skipping the key.
                var value = propertyInfo.GetValue(ViewModel)?.ToString();
                LocalizationManager.GlobalParams.SetVariable(param.Key, value);
            }

        }
        

    }
}
