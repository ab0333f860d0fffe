/*
 * An item the player can own: a named, titled asset with an owned amount that goes into the save.
 */
using TelneDor.App.Localization;
using UnityEngine;

namespace TelneDor.Core
{
    /// <summary>
    /// A ScriptableObject whose save holds only the owned Amount by default; subclasses extend
    /// SaveTo and LoadFrom to add their own fields to the same save object.
    /// </summary>
    public abstract class ItemData : ScriptableObject, INamed, ITitled, IUnquelyIdentified, ISaveable
    {
        [SerializeField]
        private string _name;
        [SerializeField]
        private string _title;
        [SerializeField]
        private string _uniqueId;

        private int _amount;

        public string Name { get { return _name; } }

        /// <summary>
        /// The serialized title is used as a localization key, and when no text exists for it the
        /// key itself is shown.
        /// </summary>
        public string Title { get { return Localization.Get(_title, true); } }

        public string UniqueId { get { return _uniqueId; } }

        public int Amount
        {
            get { return _amount; }
            set
            {
                int oldAmount = _amount;
                // Assigning the current amount does nothing, so OnAmountChanged fires only on a
                // real change and receives both the old and the new value.
                if (oldAmount == value)
                {
                    return;
                }
                _amount = value;
                OnAmountChanged(oldAmount, value);
            }
        }

        public virtual long LongMaxQuantity { get { return long.MaxValue; } }

        public bool CanAdd(int quantity)
        {
            // Widened to long so the sum cannot wrap; with 5 owned, CanAdd(-6) gives -1, which is
            // below zero, so the result is false.
            long amount = (long)_amount + quantity;
            return amount >= 0 && amount <= LongMaxQuantity;
        }

        public virtual void OnAmountChanged(int oldAmount, int newAmount)
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        /// <summary>
        /// An override that skips this base call leaves Amount out of the save.
        /// </summary>
        protected virtual void SaveTo(SaveObject saveObject, SaveDocument document)
        {
            saveObject["Amount"] = _amount;
        }

        protected virtual void LoadFrom(SaveObject saveObject, SaveDocument document)
        {
            // The field is written directly, so loading raises no OnAmountChanged.
            if (saveObject.Has("Amount"))
            {
                _amount = (int)saveObject["Amount"];
            }
        }

        public SaveValue Save(SaveDocument document)
        {
            SaveObject saveObject = new SaveObject();
            SaveTo(saveObject, document);
            return saveObject;
        }

        public void Load(SaveValue value, SaveDocument document)
        {
            // A value that is not a SaveObject, null included, is skipped, and the item keeps its
            // current state.
            SaveObject saveObject = value as SaveObject;
            if (saveObject != null)
            {
                LoadFrom(saveObject, document);
            }
        }
    }
}
