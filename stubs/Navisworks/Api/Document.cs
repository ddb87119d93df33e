// Stand-in for the Navisworks host API (Autodesk.Navisworks.Api and .DocumentParts): the document,
// its models, current selection, selection sets, transactions and permanent overrides. A document is
// saved (.nwf/.nwd) as a plain JSON file that names its model files and keeps what the session added
// to them (user-defined attributes, selection sets); see ModelFile.cs and stubs/README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Autodesk.Navisworks.Api.DocumentParts;

namespace Autodesk.Navisworks.Api
{
    public class Document
    {
        internal readonly List<Model> mModels = new List<Model>();
        internal readonly List<SelectionSet> mSelectionSets = new List<SelectionSet>();
        int mTransactionDepth;

        internal Document()
        {
            Models = new DocumentModels(this);
            CurrentSelection = new DocumentCurrentSelection(this);
            CurrentViewpoint = new DocumentCurrentViewpoint();
            SelectionSets = new DocumentSelectionSets(this);
            ActiveView = new View(this);
            DocumentInfo = new DocumentInfoPart();
        }

        /// <summary>The file last opened or saved as; empty for a new document.</summary>
        public string FileName { get; private set; } = string.Empty;
        public string CurrentFileName => FileName;
        public Units Units { get; internal set; } = Units.Meters;
        public bool IsClear => mModels.Count == 0;
        /// <summary>
        /// Always false in this stub; the host's Document reports true once it has been disposed.
        /// </summary>
        public bool IsDisposed => false;
        public bool IsActiveTransaction => mTransactionDepth > 0;
        public DocumentModels Models { get; }
        public DocumentCurrentSelection CurrentSelection { get; }
        public DocumentCurrentViewpoint CurrentViewpoint { get; }
        public DocumentSelectionSets SelectionSets { get; }
        public DocumentInfoPart DocumentInfo { get; }
        public View ActiveView { get; }

        public event EventHandler FileNameChanged;
        public event EventHandler<FileSaveEventArgs> FileSaved;

        public Transaction BeginTransaction(string displayName)
        {
            mTransactionDepth++;
            return new Transaction(() => mTransactionDepth--);
        }

        /// <summary>Box of all geometry, hidden items left out when asked; a point box at the origin when empty.</summary>
        public BoundingBox3D GetBoundingBox(bool ignoreHidden)
        {
            var items = mModels.SelectMany(m => m.RootItem.SelfAndDescendants());
            if (ignoreHidden)
                items = items.Where(i => !i.Ancestors.Concat(new[] { i }).Any(a => a.IsHidden));
            return ModelItem.Bounds(items) ?? new BoundingBox3D(new Point3D(0, 0, 0), new Point3D(0, 0, 0));
        }

        public bool TrySaveFile(string fileName)
        {
            try
            {
                Save(fileName);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return false;
            }
        }

        internal void Save(string fileName)
        {
            fileName = Path.GetFullPath(fileName);
            ModelFile.SaveDocument(this, fileName);
            SetFileName(fileName);
            FileSaved?.Invoke(this, new FileSaveEventArgs(fileName));
        }

        /// <summary>Opens a saved document (.nwf/.nwd) or a model file in place of the current content.</summary>
        internal void Open(string fileName)
        {
            fileName = Path.GetFullPath(fileName);
            var loaded = new Document();
            ModelFile.Load(loaded, fileName);
            ChangeModels(() =>
            {
                foreach (ModelItem item in mModels.SelectMany(m => m.RootItem.SelfAndDescendants()))
                    item.mDisposed = true;
                mModels.Clear();
                mSelectionSets.Clear();
                CurrentSelection.Clear();
                mModels.AddRange(loaded.mModels);
                mSelectionSets.AddRange(loaded.mSelectionSets);
                Units = loaded.Units;
                DocumentInfo.Value = loaded.DocumentInfo.Value;
            });
            SetFileName(fileName);
        }

        internal void Append(string fileName)
        {
            ChangeModels(() => ModelFile.Load(this, Path.GetFullPath(fileName)));
        }

        void ChangeModels(Action change)
        {
            Models.RaiseChanging();
            change();
            Models.RaiseChanged();
        }

        void SetFileName(string fileName)
        {
            if (FileName == fileName)
                return;
            FileName = fileName;
            FileNameChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DocumentInfo
    {
        internal DocumentInfo(Guid sourceGuid) { SourceGuid = sourceGuid; }

        public Guid SourceGuid { get; }
    }

    public class FileSaveEventArgs : EventArgs
    {
        internal FileSaveEventArgs(string fileName) { FileName = fileName; }

        public string FileName { get; }
    }

    /// <summary>Open until disposed.</summary>
    public class Transaction : IDisposable
    {
        readonly Action mOnDispose;

        internal Transaction(Action onDispose) { mOnDispose = onDispose; }

        public bool IsCommitted { get; private set; }
        public bool IsDisposed { get; private set; }

        public void Commit() { IsCommitted = true; }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            mOnDispose();
        }
    }

    /// <summary>A copy of a selection, independent of the document's current selection.</summary>
    public class Selection : IDisposable
    {
        readonly Document mDocument;
        readonly List<ModelItem> mItems;

        internal Selection(Document document, IEnumerable<ModelItem> items)
        {
            mDocument = document;
            mItems = items.ToList();
        }

        public ModelItemCollection GetSelectedItems() => new ModelItemCollection(mItems);

        /// <summary>Selects every model's root item.</summary>
        public void SelectAll()
        {
            mItems.Clear();
            mItems.AddRange(mDocument.mModels.Select(m => m.RootItem));
        }

        /// <summary>
        /// Empty here, so disposing a copy releases nothing; the host's Selection is backed by a
        /// native object that Dispose releases.
        /// </summary>
        public void Dispose() { }
    }

    public class SavedItem
    {
        internal SavedItem(string displayName) { DisplayName = displayName; }

        public string DisplayName { get; }
    }

    public class SelectionSet : SavedItem
    {
        internal readonly List<ModelItem> mItems;

        internal SelectionSet(string displayName, IEnumerable<ModelItem> items) : base(displayName)
        {
            mItems = items.ToList();
        }

        public ModelItemCollection ExplicitModelItems => new ModelItemCollection(mItems);
    }

    public class GroupItem : SavedItem
    {
        internal GroupItem(IList<SavedItem> children) : base(string.Empty)
        {
            Children = new SavedItemCollection(children);
        }

        public SavedItemCollection Children { get; }
    }

    public class SavedItemCollection : IEnumerable<SavedItem>
    {
        readonly IList<SavedItem> mItems;

        internal SavedItemCollection(IList<SavedItem> items) { mItems = items; }

        public int Count => mItems.Count;
        public SavedItem this[int index] => mItems[index];

        /// <summary>Index of the first item with this display name, or -1.</summary>
        public int IndexOfDisplayName(string displayName)
        {
            for (int i = 0; i < mItems.Count; i++)
                if (mItems[i].DisplayName == displayName)
                    return i;
            return -1;
        }

        public IEnumerator<SavedItem> GetEnumerator() => mItems.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.Navisworks.Api.DocumentParts
{
    public class DocumentModels : IEnumerable<Model>
    {
        readonly Document mDocument;

        internal DocumentModels(Document document) { mDocument = document; }

        public int Count => mDocument.mModels.Count;

        public event EventHandler CollectionChanging;
        public event EventHandler CollectionChanged;

        internal void RaiseChanging() => CollectionChanging?.Invoke(mDocument, EventArgs.Empty);
        internal void RaiseChanged() => CollectionChanged?.Invoke(mDocument, EventArgs.Empty);

        /// <summary>Model index, then the child index at each level below the root.</summary>
        public Collection<int> CreateIndexPath(ModelItem item)
        {
            var path = new List<int>();
            ModelItem current = item;
            for (; current.mParent != null; current = current.mParent)
                path.Insert(0, current.mParent.mChildren.IndexOf(current));
            path.Insert(0, mDocument.mModels.IndexOf(current.mModel));
            return new Collection<int>(path);
        }

        /// <summary>The item at the index path, or null.</summary>
        public ModelItem ResolveIndexPath(Collection<int> path)
        {
            if (path == null || path.Count == 0 || path[0] < 0 || path[0] >= mDocument.mModels.Count)
                return null;
            ModelItem item = mDocument.mModels[path[0]].RootItem;
            for (int i = 1; i < path.Count; i++)
            {
                if (path[i] < 0 || path[i] >= item.mChildren.Count)
                    return null;
                item = item.mChildren[path[i]];
            }
            return item;
        }

        public void OverridePermanentColor(IEnumerable<ModelItem> items, Color color)
        {
            foreach (ModelItem item in items)
                item.mOverrideColor = color;
        }

        /// <summary>Transparency from 0 (opaque) to 1.</summary>
        public void OverridePermanentTransparency(IEnumerable<ModelItem> items, double transparency)
        {
            foreach (ModelItem item in items)
                item.mOverrideTransparency = transparency;
        }

        /// <summary>Clears colour and transparency overrides on the items and everything below them.</summary>
        public void ResetPermanentMaterials(IEnumerable<ModelItem> items)
        {
            foreach (ModelItem item in items.SelectMany(i => i.SelfAndDescendants()))
            {
                item.mOverrideColor = null;
                item.mOverrideTransparency = null;
            }
        }

        /// <summary>Moves the items in world space by the transform, after any earlier override.</summary>
        public void OverridePermanentTransform(IEnumerable<ModelItem> items, Transform3D transform, bool updateModel)
        {
            foreach (ModelItem item in items)
                item.mOverride = item.mOverride == null ? transform : Transform3D.Multiply(transform, item.mOverride);
        }

        public IEnumerator<Model> GetEnumerator() => mDocument.mModels.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DocumentCurrentSelection
    {
        readonly Document mDocument;
        readonly List<ModelItem> mItems = new List<ModelItem>();

        internal DocumentCurrentSelection(Document document) { mDocument = document; }

        /// <summary>Raised after every change (the host's window follows it).</summary>
        internal event EventHandler Changed;

        public ModelItemCollection SelectedItems => new ModelItemCollection(mItems);

        public Selection CreateCopy() => new Selection(mDocument, mItems);

        public void Clear() => Change(() => mItems.Clear());

        public void Add(ModelItem item) => AddRange(new[] { item });

        public void AddRange(IEnumerable<ModelItem> items) =>
            Change(() => mItems.AddRange(items.Where(i => !mItems.Contains(i)).Distinct().ToList()));

        public void CopyFrom(IEnumerable<ModelItem> items)
        {
            var list = items.Distinct().ToList();
            Change(() => { mItems.Clear(); mItems.AddRange(list); });
        }

        /// <summary>Selects every model's root item.</summary>
        public void SelectAll() => CopyFrom(mDocument.mModels.Select(m => m.RootItem));

        void Change(Action change)
        {
            change();
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DocumentSelectionSets
    {
        readonly Document mDocument;

        internal DocumentSelectionSets(Document document) { mDocument = document; }

        public GroupItem RootItem => new GroupItem(mDocument.mSelectionSets.Cast<SavedItem>().ToList());
    }

    public class DocumentCurrentViewpoint
    {
        internal DocumentCurrentViewpoint() { }

        public event EventHandler Changed;

        internal void RaiseChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    public class DocumentInfoPart
    {
        internal DocumentInfoPart() { }

        public DocumentInfo Value { get; internal set; } = new DocumentInfo(Guid.NewGuid());
    }
}
