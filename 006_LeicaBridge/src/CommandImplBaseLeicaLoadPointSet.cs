using SelriLia;
using static SelriLia.Command;
using System;
using System.IO;

namespace LeicaBridge
{
    /// <summary>
    /// Provides access to command protocols directly from within the assembly code.
    /// The command protocol simply means the data sent to the executing MELROZO object
    /// for proper behavior.
    /// </summary>
    public static class CommandImplBaseLeicaLoadPointSet
    {
        /// <summary>
        ///  Our name of the command.
        /// </summary>
        private const string NAME = "LeicaLoadPointSet";

        /// <summary>
        /// Each call returns a new command object, so no state is shared between invocations.
        /// </summary>
        public static SelriLia.Command.I Create()
        {
            return new Concrete();
        }

        /// <summary>
        /// This is the concrete implementation of our command.
        /// Keep in mind that your constructor MUST pass our identifying name.
        /// </summary>
        private class Concrete
            : SelriLia.Command.Base
        {
            //------------------------------------------------------------------------------
            //
            //                             CONSTRUCTOR
            //
            //------------------------------------------------------------------------------
            #region CONSTRUCTOR

            public Concrete()
                :
                base(NAME)
            {
            }

            #endregion

            //------------------------------------------------------------------------------
            //
            //                             PUBLIC PROPERTIES
            //
            //------------------------------------------------------------------------------
            #region PUBLIC PROPERTIES

            /// <summary>
            /// The path to the file to load.
            /// </summary>
            [PropertyAttribute(false)]
            public String PathToLeicaFile
            {
                get;
                set;
            }

            #endregion

            //------------------------------------------------------------------------------
            //
            //                             IMPLEMENT ABSTRACT
            //
            //------------------------------------------------------------------------------
            #region IMPLEMENT ABSTRACT

            protected override void vExecute()
            {
                // This fails before the path checks; anything after it only runs if the failure
                // does not stop execution.
                CONTRACTS.FailNotImplemented();

                // A null path goes to the failure below; a non-null path is only checked for
                // existence, not loaded.
                if (PathToLeicaFile != null)
                {
                    CONTRACTS.Assert(File.Exists(PathToLeicaFile), "File does not exist");
                    return;
                }
                CONTRACTS.Fail("path is null.");
            }

            /// <summary>
            /// The argument name must match the PathToLeicaFile property so the signature binds to
            /// it.
            /// </summary>
            protected override void vInitialize()
            {
                CreateSignature()
                    .AddArg("PathToLeicaFile");
            }

            /// <summary>
            /// No licence check is applied to this command.
            /// </summary>
            protected override bool vIsLicensedToExecute()
            {
                return true;
            }

            #endregion

        }
    }
}
