// Stand-in for the Navisworks host API (Autodesk.Navisworks.Api.Plugins): plug-in base classes, the
// attributes that declare them, and the host's plug-in registry (a plug-in's id is its [Plugin] name,
// a dot and its developer id).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Navisworks.Api.Plugins;

namespace Autodesk.Navisworks.Api.Plugins
{
    public abstract class Plugin
    {
    }

    public abstract class CommandHandlerPlugin : Plugin
    {
        public abstract int ExecuteCommand(string name, params string[] parameters);

        public virtual CommandState CanExecuteCommand(string name) => new CommandState(true);

        public virtual bool TryShowCommandHelp(string name) => false;
    }

    public abstract class AddInPlugin : Plugin
    {
        public abstract int Execute(params string[] parameters);
    }

    public class CommandState
    {
        public CommandState(bool isEnabled) { IsEnabled = isEnabled; }

        public bool IsEnabled { get; }
    }

    /// <summary>
    /// This stub's CallCanExecute has only Always, unlike Navisworks, whose enum also has values
    /// such as DocumentNotClear; a [Command] that sets any other value will not compile here.
    /// </summary>
    public enum CallCanExecute { Always }

    /// <summary>
    /// This stub's AddInLocation has only None, unlike Navisworks, where add-ins are commonly
    /// declared with AddInLocation.AddIn and the enum has further locations; code that names any
    /// other location will not compile against this stub.
    /// </summary>
    public enum AddInLocation { None }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginAttribute : Attribute
    {
        public PluginAttribute(string name, string developerId)
        {
            Name = name;
            DeveloperId = developerId;
        }

        public string Name { get; }
        public string DeveloperId { get; }
        public string DisplayName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CommandAttribute : Attribute
    {
        public CommandAttribute(string id) { Id = id; }

        public string Id { get; }
        public string LargeIcon { get; set; }
        public string ToolTip { get; set; }
        public CallCanExecute CallCanExecute { get; set; }
        public bool LoadForCanExecute { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddInPluginAttribute : Attribute
    {
        public AddInPluginAttribute(AddInLocation location) { Location = location; }

        public AddInLocation Location { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StringsAttribute : Attribute
    {
        public StringsAttribute(string fileName) { FileName = fileName; }

        public string FileName { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RibbonLayoutAttribute : Attribute
    {
        public RibbonLayoutAttribute(string fileName) { FileName = fileName; }

        public string FileName { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RibbonTabAttribute : Attribute
    {
        public RibbonTabAttribute(string id) { Id = id; }

        public string Id { get; }
    }

    /// <summary>A registered plug-in class; the plug-in object is made on the first load.</summary>
    public class PluginRecord
    {
        Plugin mPlugin;

        internal PluginRecord(Type type, PluginAttribute attribute)
        {
            Type = type;
            Attribute = attribute;
        }

        internal Type Type { get; }
        internal PluginAttribute Attribute { get; }
        internal string Id => Attribute.Name + "." + Attribute.DeveloperId;

        /// <summary>The plug-in object, or null when it cannot be made.</summary>
        public Plugin LoadPlugin()
        {
            if (mPlugin == null)
            {
                try
                {
                    mPlugin = (Plugin)Activator.CreateInstance(Type);
                }
                catch (Exception e) when (e is TargetInvocationException || e is MissingMethodException || e is InvalidCastException)
                {
                    Console.Error.WriteLine("Plug-in " + Id + " could not be loaded: " + (e.InnerException ?? e).Message);
                }
            }
            return mPlugin;
        }
    }
}

namespace Autodesk.Navisworks.Api.ApplicationParts
{
    public class ApplicationPlugins
    {
        readonly List<PluginRecord> mRecords = new List<PluginRecord>();
        readonly HashSet<Assembly> mScanned = new HashSet<Assembly>();

        internal ApplicationPlugins() { }

        internal IList<PluginRecord> Records => mRecords;

        /// <summary>The plug-in with this id, or null. Plug-in classes in assemblies already loaded
        /// (not only those the host loaded from its Plugins folder) are registered on demand.</summary>
        public PluginRecord FindPlugin(string id)
        {
            PluginRecord found = mRecords.FirstOrDefault(r => r.Id == id);
            if (found == null)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    Register(assembly);
                found = mRecords.FirstOrDefault(r => r.Id == id);
            }
            return found;
        }

        /// <summary>Registers the assembly's plug-in classes (by their [Plugin] attributes).</summary>
        internal void Register(Assembly assembly)
        {
            if (assembly.IsDynamic || !mScanned.Add(assembly) ||
                !assembly.GetReferencedAssemblies().Any(n => n.Name == typeof(Plugin).Assembly.GetName().Name))
                return;
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            foreach (Type type in types)
            {
                var attribute = type.GetCustomAttribute<PluginAttribute>();
                if (attribute != null && typeof(Plugin).IsAssignableFrom(type) && !type.IsAbstract)
                    mRecords.Add(new PluginRecord(type, attribute));
            }
        }
    }
}
