// Stand-in for CSLA .NET: editable and read-only business objects, lists and commands, with only
// the members this repository calls. See Core.cs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Csla.Core;

namespace Csla
{
    /// <summary>
    /// An editable object. A new one is new and dirty; a fetched one is made old by the data portal.
    /// Save runs DataPortal_Insert, DataPortal_Update or DataPortal_DeleteSelf on the object itself.
    /// </summary>
    [Serializable]
    public abstract class BusinessBase<T> : ManagedObjectBase<T>, IEditableBusinessObject, ISupportUndo, IUndoableObject,
        INotifyBusy, INotifyUnhandledAsyncException, IPortalTarget, INotifyPropertyChanged
        where T : BusinessBase<T>
    {
        private readonly Rules.BusinessRules _rules = new Rules.BusinessRules();
        private bool _isNew = true;
        private bool _isDirty = true;
        private bool _isDeleted;
        private bool _isChild;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected BusinessBase() { }

        public bool IsNew
        {
            get { return _isNew; }
        }

        bool ITrackStatus.IsDirty
        {
            get { return _isDirty; }
        }

        bool ITrackStatus.IsDeleted
        {
            get { return _isDeleted; }
        }

        bool IPortalTarget.IsChild
        {
            get { return _isChild; }
        }

        protected Rules.BusinessRules BusinessRules
        {
            get { return _rules; }
        }

        /// <summary>No property check is ever refused here, so there is nothing to bypass.</summary>
        protected IDisposable BypassPropertyChecks
        {
            get { return new NoChecks(); }
        }

        private sealed class NoChecks : IDisposable
        {
            public void Dispose() { }
        }

        /// <summary>
        /// Always true in this stub, unlike CSLA, which answers from the authorization rules
        /// registered for the property. CanWriteProperty below is the same, so GetProperty never
        /// falls back to the default and SetProperty never throws its SecurityException.
        /// </summary>
        public virtual bool CanReadProperty(IPropertyInfo property)
        {
            return true;
        }

        public virtual bool CanWriteProperty(IPropertyInfo property)
        {
            return true;
        }

        protected P GetProperty<P>(PropertyInfo<P> property)
        {
            return CanReadProperty(property) ? ReadProperty(property) : property.DefaultValue;
        }

        protected P GetProperty<P>(PropertyInfo<P> property, P field)
        {
            return field;
        }

        /// <summary>
        /// Unlike CSLA, setting a property here runs no business rule for it. It only skips an
        /// equal value that is already stored, then stores the new value, marks the object dirty
        /// and raises PropertyChanged.
        /// </summary>
        protected void SetProperty<P>(PropertyInfo<P> property, P value)
        {
            if (!CanWriteProperty(property))
                throw new System.Security.SecurityException("Property " + property.Name + " can't be written.");
            if (FieldManager.FieldExists(property) && Equals(ReadProperty(property), value))
                return;
            LoadProperty(property, value);
            _isDirty = true;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property.Name));
        }

        protected P GetPropertyConvert<F, P>(PropertyInfo<F> property)
        {
            return (P)ValueCoercion.To(typeof(P), GetProperty(property));
        }

        protected void SetPropertyConvert<P, F>(PropertyInfo<P> property, F value)
        {
            SetProperty(property, (P)ValueCoercion.To(typeof(P), value));
        }

        protected void MarkAsChild()
        {
            _isChild = true;
        }

        protected void MarkOld()
        {
            _isNew = false;
            _isDirty = false;
        }

        protected void MarkNew()
        {
            _isNew = true;
            _isDirty = true;
            _isDeleted = false;
        }

        void IPortalTarget.MarkAsChild() { MarkAsChild(); }
        void IPortalTarget.MarkOld() { MarkOld(); }
        void IPortalTarget.MarkNew() { MarkNew(); }

        void IPortalTarget.MarkDeleted()
        {
            _isDeleted = true;
            _isDirty = true;
        }

        /// <summary>Marks the object for deletion; the next Save deletes it.</summary>
        public virtual void Delete()
        {
            ((IPortalTarget)this).MarkDeleted();
        }

        /// <summary>
        /// CSLA's Save throws for an invalid object and calls the data portal only when the object
        /// is dirty. This stub checks neither, so saving an unchanged fetched object still runs
        /// DataPortal_Update.
        /// </summary>
        public virtual T Save()
        {
            if (_isChild)
                throw new NotSupportedException("A child object is saved through its parent.");
            if (_isDeleted)
            {
                if (!_isNew)
                    DataPortal.Invoke(this, "DataPortal_DeleteSelf");
                MarkNew();
            }
            else
            {
                DataPortal.Invoke(this, _isNew ? "DataPortal_Insert" : "DataPortal_Update");
                MarkOld();
            }
            return (T)this;
        }

        protected virtual void DataPortal_Create()
        {
            BusinessRules.CheckRules();
        }

        protected virtual void Child_Create()
        {
            BusinessRules.CheckRules();
        }

        protected virtual void DataPortal_Insert()
        {
            throw new NotSupportedException(GetType().Name + " can't be inserted.");
        }

        protected virtual void DataPortal_Update()
        {
            throw new NotSupportedException(GetType().Name + " can't be updated.");
        }

        protected virtual void DataPortal_DeleteSelf()
        {
            throw new NotSupportedException(GetType().Name + " can't be deleted.");
        }
    }

    /// <summary>
    /// An editable list of child objects. A removed child that is not new goes to DeletedList, and
    /// Child_Update deletes those first, then inserts the new children and updates the changed ones.
    /// </summary>
    [Serializable]
    public abstract class BusinessListBase<T, C> : BindingList<C>, IBusinessObject
        where T : BusinessListBase<T, C>
        where C : IEditableBusinessObject
    {
        private readonly List<C> _deletedList = new List<C>();
        private bool _isChild;

        protected BusinessListBase() { }

        protected List<C> DeletedList
        {
            get { return _deletedList; }
        }

        protected void MarkAsChild()
        {
            _isChild = true;
        }

        /// <summary>Marks a child as stored, for a list that saves its new children itself.</summary>
        protected void MarkChildOld(C child)
        {
            ((IPortalTarget)child).MarkOld();
        }

        protected override object AddNewCore()
        {
            C child = DataPortal.CreateChild<C>();
            Add(child);
            return child;
        }

        protected override void InsertItem(int index, C item)
        {
            ((IPortalTarget)item).MarkAsChild();
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            Deleted(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (C item in this)
                Deleted(item);
            base.ClearItems();
        }

        private void Deleted(C item)
        {
            if (!item.IsNew)
            {
                ((IPortalTarget)item).MarkDeleted();
                _deletedList.Add(item);
            }
        }

        protected virtual void Child_Create() { }

        protected virtual void Child_Update(params object[] parameters)
        {
            foreach (C child in _deletedList)
                DataPortal.UpdateChild(child, parameters);
            _deletedList.Clear();
            foreach (C child in this)
                DataPortal.UpdateChild(child, parameters);
        }

        protected virtual void DataPortal_Update()
        {
            throw new NotSupportedException(GetType().Name + " can't be updated.");
        }

        /// <summary>
        /// Unlike CSLA, which refuses an invalid list and skips one that is not dirty, this stub
        /// always runs DataPortal_Update and returns the same instance.
        /// </summary>
        public virtual T Save()
        {
            if (_isChild)
                throw new NotSupportedException("A child list is saved through its parent.");
            DataPortal.Invoke(this, "DataPortal_Update");
            return (T)this;
        }

        /// <summary>A deep copy.</summary>
        public T Clone()
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, this);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }

    [Serializable]
    public abstract class ReadOnlyBase<T> : IBusinessObject where T : ReadOnlyBase<T> { }

    /// <summary>A read-only list; its own fetch fills it.</summary>
    [Serializable]
    public abstract class ReadOnlyListBase<T, C> : BindingList<C>, IBusinessObject where T : ReadOnlyListBase<T, C>
    {
        protected ReadOnlyListBase() { }

        public bool IsReadOnly { get; protected set; }
    }

    [Serializable]
    public abstract class CommandBase<T> : ManagedObjectBase<T>, IBusinessObject where T : CommandBase<T>
    {
        protected virtual void DataPortal_Execute()
        {
            throw new NotSupportedException(GetType().Name + " can't be executed.");
        }
    }
}
