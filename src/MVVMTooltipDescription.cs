/*
 * Asset that describes tooltip content for one view model type. It holds the wrapping view model
 * type, four texts (title, header, additional info, description) that are each either a literal
 * with localization parameters applied or an I2 term translated by key, a map from I2 parameter
 * names to view model property names, and a list of direct sets that each name a content type, a
 * view model property and a content method. Types are stored as assembly-qualified names and
 * resolved with Type.GetType on first read into a cache. The nested entry classes keep a reference
 * back to this asset so their property lists come from its wrapping type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using ModestTree;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace VM.MVVM {

    [CreateAssetMenu(menuName = "VM/MVVM/TooltipDescription", fileName = "MVVMTooltipDescription")]
    public class MVVMTooltipDescription : SerializedScriptableObject {


        //обработка типов
        [SerializeField] string WrappingTypeName;
        /// <summary>
        /// Cached resolved type; while it is null the getter tries again from WrappingTypeName.
        /// </summary>
        [SerializeField] Type _WrappingType;
        [SerializeField, ShowInInspector, ValueDropdown("GetAllBindingTypes")]
        public Type WrappingType {
            get {
                // Type.GetType returns null for a name it cannot resolve, which leaves the cache
                // null so the next read retries.
                if (_WrappingType == null && !string.IsNullOrEmpty(WrappingTypeName)) {
                    _WrappingType = Type.GetType(WrappingTypeName);
                }
                return _WrappingType;
            }
            set {
                _WrappingType = value;
                // Clearing stores the non-empty text "null", so later reads call Type.GetType on
                // it and get null.
                WrappingTypeName = _WrappingType != null ? _WrappingType.AssemblyQualifiedName : "null";
            }
        }

        /// <summary>
        /// Supplies the options for the wrapping type dropdown.
        /// </summary>
        IEnumerable GetAllBindingTypes() {
            return MVVMTools.GetAllBindingTypes();
        }



        /// <summary>
        /// Maps an I2 global parameter name to the entry naming the view model property whose value
        /// fills it.
        /// </summary>
        public Dictionary<string, TooltipParameter> Parameters = new Dictionary<string, TooltipParameter>();

        /// <summary>
        /// Dictionary.Add throws when the parameter name is already present.
        /// </summary>
        void AddParameter(string parameterName) {
            Parameters.Add(parameterName, new TooltipParameter(this));
        }

        /// <summary>
        /// True while no wrapping type is set.
        /// </summary>
        bool ParametersHideIf() {
            return WrappingType == null;
        }

        [Serializable]
        public class TooltipParameter {
            [SerializeField, HideInInspector] MVVMTooltipDescription TooltipDescription;
            [SerializeField] string Property;

            internal TooltipParameter(MVVMTooltipDescription tooltipDescription) {
                this.TooltipDescription = tooltipDescription;
            }

            /// <summary>
            /// Lists the wrapping type's public properties that carry the binding attribute, as
            /// name-to-name items; empty when no wrapping type is set.
            /// </summary>
            IEnumerable GetAllProperties() {
                var properties = new List<ValueDropdownItem>();
                if(TooltipDescription.WrappingType == null) {
                    return properties;
                }
                foreach (var property in TooltipDescription.WrappingType.GetProperties()) {
                    if (property.HasAttribute(typeof(MVVMBidingAttribute))) {
                        properties.Add(new ValueDropdownItem(property.Name, property.Name));
                    }
                }
                return properties;
            }
            public string GetName() {
                return Property;
            }


        }
        
        /// <summary>
        /// Data serialized under the auto-property backing-field name also loads into this field.
        /// </summary>
        [SerializeField, HideInInspector, FormerlySerializedAs("<Title>k__BackingField")] protected string Title_Literal;
        [SerializeField] protected bool Title_UseTranslation;
        [SerializeField] protected string Title_TranslationKey;
        /// <summary>
        /// Read-only mirror of Title; the empty setter discards writes.
        /// </summary>
        protected string Title_TranslationValue {
            get { return Title; }
            private set { }
        }
        /// <summary>
        /// While translation is on, writes are ignored and the literal keeps its last value.
        /// </summary>
        public string Title {
            set {
                if (Title_UseTranslation) {
                    return;
                }
                Title_Literal = value;
            }
            // Translation mode returns the term translated by key; literal mode returns the
            // literal after I2 applies the current global parameters, which is how values set by
            // the binder reach the text.
            get {
                if (Title_UseTranslation) {
                    return LocalizationManager.GetTermTranslation(Title_TranslationKey);
                }
                string text = Title_Literal;
                LocalizationManager.ApplyLocalizationParams(ref text);
                return text;
            }
        }

        /// <summary>
        /// Header follows the same literal-or-term scheme as Title.
        /// </summary>
        [SerializeField, HideInInspector, FormerlySerializedAs("<Header>k__BackingField")] protected string Header_Literal;
        [SerializeField] protected bool Header_UseTranslation;
        [SerializeField] protected string Header_TranslationKey;
        protected string Header_TranslationValue {
            get { return Header; }
            private set { }
        }
        public string Header {
            set {
                if (Header_UseTranslation) {
                    return;
                }
                Header_Literal = value;
            }
            get {
                if (Header_UseTranslation) {
                    return LocalizationManager.GetTermTranslation(Header_TranslationKey);
                }
                string text = Header_Literal;
                LocalizationManager.ApplyLocalizationParams(ref text);
                return text;
            }
        }

        
        /// <summary>
        /// AdditionalInfo follows the same literal-or-term scheme as Title.
        /// </summary>
        [SerializeField, HideInInspector, FormerlySerializedAs("<AdditionalInfo>k__BackingField")] protected string AdditionalInfo_Literal;
        [SerializeField] protected bool AdditionalInfo_UseTranslation;
        [SerializeField] protected string AdditionalInfo_TranslationKey;
        protected string AdditionalInfo_TranslationValue {
            get { return AdditionalInfo; }
            private set { }
        }
        public string AdditionalInfo {
            set {
                if (AdditionalInfo_UseTranslation) {
                    return;
                }
                AdditionalInfo_Literal = value;
            }
            get {
                if (AdditionalInfo_UseTranslation) {
                    return LocalizationManager.GetTermTranslation(AdditionalInfo_TranslationKey);
                }
                string text = AdditionalInfo_Literal;
                LocalizationManager.ApplyLocalizationParams(ref text);
                return text;
            }
        }
        
        /// <summary>
        /// Description follows the same literal-or-term scheme as Title.
        /// </summary>
        [SerializeField, HideInInspector, FormerlySerializedAs("<Description>k__BackingField")] protected string Description_Literal;
        [SerializeField] protected bool Description_UseTranslation;
        [SerializeField] protected string Description_TranslationKey;
        protected string Description_TranslationValue {
            get { return Description; }
            private set { }
        }
        public string Description {
            set {
                if (Description_UseTranslation) {
                    return;
                }
                Description_Literal = value;
            }
            get {
                if (Description_UseTranslation) {
                    return LocalizationManager.GetTermTranslation(Description_TranslationKey);
                }
                string text = Description_Literal;
                LocalizationManager.ApplyLocalizationParams(ref text);
                return text;
            }
        }
        
        /// <summary>
        /// Loads I2 sources when none are loaded, then gathers every term key from all sources with
        /// an empty entry first; a key present in several sources appears more than once.
        /// </summary>
        List<string> TranslationKeys() {
            if (LocalizationManager.Sources.Count == 0) {
                LocalizationManager.UpdateSources();
            }
            return LocalizationManager.Sources.SelectMany((x) => x.mDictionary.Keys).ToList().Prepend("").ToList();
        }

        

        /// <summary>
        /// At refresh, each entry calls one method on the tooltip content with one view model
        /// property value.
        /// </summary>
        public List<TooltipDirectSet> DirectSets = new List<TooltipDirectSet>();

        void AddDirectSet() {
            DirectSets.Add(new TooltipDirectSet(this));
        }

        [Serializable]
        public class TooltipDirectSet {
            [SerializeField, HideInInspector] MVVMTooltipDescription TooltipDescription;
            
            [SerializeField] string ContentTypeName;
            /// <summary>
            /// Cached resolved content type, resolved from ContentTypeName the same way as
            /// WrappingType.
            /// </summary>
            [SerializeField] Type _ContentType;
            [ShowInInspector, ValueDropdown("GetAllDescriptiveTooltipContentTypes")]
            public Type ContentType {
                get {
                    if (_ContentType == null && !string.IsNullOrEmpty(ContentTypeName)) {
                        _ContentType = Type.GetType(ContentTypeName);
                    }
                    return _ContentType;
                }
                set {
                    _ContentType = value;
                    ContentTypeName = _ContentType.AssemblyQualifiedName;
                }
            }

            [SerializeField] string Property;

            public string GetPropertyName() {
                return Property;
            }

            /// <summary>
            /// Same binding-attribute property list as the parameter entries, taken from the owning
            /// asset's wrapping type.
            /// </summary>
            IEnumerable GetAllProperties() {
                var properties = new List<ValueDropdownItem>();
                if(TooltipDescription.WrappingType == null) {
                    return properties;
                }
                foreach (var property in TooltipDescription.WrappingType.GetProperties()) {
                    if (property.HasAttribute(typeof(MVVMBidingAttribute))) {
                        properties.Add(new ValueDropdownItem(property.Name, property.Name));
                    }
                }
                return properties;
            }

            [SerializeField] string SetMethod;
            public string GetSetMethodName() {
                return SetMethod;
            }

            /// <summary>
            /// Offers every public method name of the content type, including inherited methods and
            /// property accessors; empty when no content type is set.
            /// </summary>
            IEnumerable GetSetMethods() {
                var methods = new List<ValueDropdownItem>();
                if(ContentType == null) {
                    return methods;
                }
                foreach (var method in ContentType.GetMethods()) {
                    methods.Add(new ValueDropdownItem(method.Name, method.Name));
                }
                return methods;
            }
            
            internal TooltipDirectSet(MVVMTooltipDescription tooltipDescription) {
                this.TooltipDescription = tooltipDescription;
            }


            /// <summary>
            /// Options are all types that inherit the descriptive tooltip content class.
            /// </summary>
            public static IEnumerable GetAllDescriptiveTooltipContentTypes()
            {
                return MVVMTools.GetAllInheritingTypes<VMDescriptiveTooltipContent>();
            }
        }
    }
}
