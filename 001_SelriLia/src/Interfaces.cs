namespace SelriLia
{
    public static partial class MELROZOStream
    {
        public static partial class Output
        {
            /// <summary>A writer: the primitive writes and the C# data extensions.</summary>
            public interface IRO : IdpOStream, IExtensionForCSharpData
            {
            }
        }

        public static partial class Input
        {
            /// <summary>A reader: the primitive reads and the C# data extensions.</summary>
            public interface IRO : IdpIStream, IExtensionForCSharpData
            {
            }
        }
    }

    public static partial class ServiceInfo
    {
        /// <summary>
        /// The only interface declared here with a member of its own.
        /// </summary>
        public interface IRO
        {
            string ExpirationDateForFeature { get; }
        }
    }

    public static partial class FileVersion
    {
        public interface IRO : VersionBase.IRO
        {
        }
    }

    public static partial class MessageLocalized
    {
        public interface IRO
        {
        }

        public static partial class Component
        {
            public interface IRO
            {
            }

            public static partial class IntegerComponent
            {
                public interface IRO
                {
                }
            }

            public static partial class LocalizableString
            {
                /// <summary>
                /// Component.I resolves through the enclosing Component class; it is not the IRO
                /// declared beside it.
                /// </summary>
                public interface I : Component.I
                {
                }
            }
        }
    }

    public static partial class DialogItemViewModel
    {
        public interface IRO
        {
        }

        public static partial class Swappable<T>
        {
            /// <summary>A view that forwards to whichever view model is current.</summary>
            public interface I : DialogItemViewModel.View.I
            {
            }
        }
    }

    public static partial class StandAloneLogger
    {
        public interface I : IRO
        {
        }
    }

    public static partial class TextFileCompare
    {
        public interface I : IRO
        {
        }
    }

    public static partial class ServerAddress
    {
        public interface I : IRO
        {
        }
    }

    public static partial class LicenseChecker
    {
        public interface IRO
        {
        }
    }

    public static partial class ViewViewModelBinder
    {
        public interface IRO
        {
        }
    }

    public static partial class ViewViewModelBindingFactory
    {
        public interface IRO
        {
        }
    }

    public static partial class EmailSender
    {
        public interface IRO
        {
        }
    }

    public static partial class HostToolbarButtonViewModel
    {
        public interface IRO
        {
        }
    }

    public static partial class ArgumentConverter<T>
    {
        /// <summary>
        /// Generic through its enclosing class, so ArgumentConverter closed over different type
        /// arguments gives distinct IRO types.
        /// </summary>
        public interface IRO
        {
        }
    }
}
