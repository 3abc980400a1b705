/*
 * Base for the app's models: a Parent link, a CompositeDisposable for cleanup, and helpers that
 * set a dirty flag. Each flag helper sets the flag on this model if it implements the flag
 * interface, otherwise on the nearest ancestor that does.
 */
using DigitalMicrophoneManager.Models.Interfaces;
using Newtonsoft.Json;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prism.Mvvm;
using System;
using System.Reactive.Disposables;

namespace DigitalMicrophoneManager.Models
{
    public abstract class DmmModel : BindableBase, IDisposable
    {
        internal CompositeDisposable Disposable { get; } = new CompositeDisposable();

        [JsonIgnore]
        public IATNDDeviceFunctions RootDeviceFunctions;

        protected DmmModel() { }

        public abstract void SetupChildren();

        public virtual void Dispose() => Disposable.Dispose();

        /// <summary>
        /// Starts the search at Parent, so this model itself is never returned.
        /// </summary>
        public T GetParent<T>() where T : class => aho<T>(Parent);

        [JsonIgnore]
        public DmmModel Parent { get; set; }

        /// <summary>
        /// Tests m and then each ancestor in turn, returning the first that is a T, or null once a
        /// null Parent is reached; the chain must not form a loop or the recursion never ends.
        /// </summary>
        internal static T aho<T>(DmmModel m) where T : class => m != null ? (m as T ?? aho<T>(m.Parent)) : default(T);

        /// <summary>
        /// If neither this model nor any ancestor implements IDirtyFlag, the call does nothing.
        /// </summary>
        public void UpdateDirtyFlag(bool isDirty = true)
        {
            IDirtyFlag self = this as IDirtyFlag;
            if (self != null)
            {
                self.IsDirty.Value = isDirty;
                return;
            }
            IDirtyFlag parent =  GetParent<IDirtyFlag>();
            if (parent != null)
            {
                parent.IsDirty.Value = isDirty;
            }
        }

        public void UpdatePresetDirtyFlag(bool isDirty = true)
        {
            IPresetDirtyFlag self = this as IPresetDirtyFlag;
            if (self != null)
            {
                self.IsPresetDirty.Value = isDirty;
                return;
            }
            IPresetDirtyFlag parent = GetParent<IPresetDirtyFlag>();
            if (parent != null)
            {
                parent.IsPresetDirty.Value = isDirty;
            }
        }
    }

}
