/*
 * Registers five script commands that act on the current Navisworks document and gives them a
 * shared execution path. The static constructor runs once, before the class is first used, and
 * adds each command's Create factory to the command manager; Initialize has an empty body, so
 * calling it is enough to trigger that registration. Each command is a nested static class with a
 * NAME and a Create that returns a Concrete subclass of Base. That Concrete holds one string
 * argument and delegates to a NavisworksDocument method. Base.vExecute fetches the current
 * document, runs the subclass, logs any error and sets the return value.
 */
using System;
using SelriLia;
using static SelriLia.Command;
using Autodesk.Navisworks.Api;

namespace NavisWorksServices
{
    public static class ScriptCommands
    {
        static ScriptCommands()
        {
            RegisterCommands();
        }

        public static void Initialize() { }

        static void RegisterCommands()
        {
            // Factories are passed as method groups, not instances, so a fresh Concrete, with its
            // own argument field, exists only when something invokes Create.
            Manager.I cmdMgr = ApplicationTools.SingletonInstance.GetCommandManager();
            cmdMgr.Add(SaveNavisworksProjectAs.Create);
            cmdMgr.Add(AppendModelToNavisworks.Create);
            cmdMgr.Add(SelectModelInNavisworks.Create);
            cmdMgr.Add(AppendRCScansToNavisworks.Create);
            cmdMgr.Add(SelectAListOfModelsInNavisworks.Create);
        }

        /// <summary>
        /// Common base for the commands in this class; it seals licensing and execution, so
        /// subclasses only supply vExecuteCommand and vInitialize.
        /// </summary>
        private abstract class Base : SelriLia.Command.Base
        {
            public Base(string name) : base(name) { }

            /// <summary>
            /// Sealed and always true, so every command here reports itself licensed and no
            /// subclass can change that.
            /// </summary>
            protected sealed override bool vIsLicensedToExecute()
            {
                return true;
            }

            /// <summary>
            /// Consume the value of __executeCommand__ and call mSetReturnValue.
            /// </summary>
            protected sealed override void vExecute()
            {
                // null string if no error otherwise error.
                System.String errorString;
                // returnVal starts false, so the null-document branch reports failure without
                // calling the subclass.
                bool returnVal = false;
                NavisworksDocument doc = NavisworksDocument.GetCurrentNavisworksDocument();
                if (doc != null)
                {
                    returnVal = vExecuteCommand(doc, out errorString);
                }
                else
                {
                    errorString = "Navisworks Document was null";
                }
                // This check ties the two outputs together: a true result must come with a null or
                // empty error string, and a false result with a non-empty one. A subclass that
                // succeeds but still returns a message, such as a warning, breaks this rule.
                CONTRACTS.Assert(System.String.IsNullOrEmpty(errorString) == returnVal, "we do not have warning messages set up yet.");
                if (!System.String.IsNullOrEmpty(errorString))
                {
                    // Only a non-empty error is logged; the return value is set in either case.
                    LogMessageToOutputLogger(errorString);
                    CONTRACTS.Assert(!returnVal, "Must have message if it is unsuccessful");
                }
                SetReturnValue(returnVal);
            }

            /// <summary>
            /// Subclass determines whether to execute command
            /// </summary>
            /// <param name="iDocGuaranteedToBeNonNull"></param>
            /// <param name="oErrorString"></param>
            /// <returns></returns>
            protected abstract bool vExecuteCommand(NavisworksDocument iDocGuaranteedToBeNonNull, out string oErrorString);
        }

        /// <summary>
        /// Appends the model named by NameOfModel through
        /// NavisworksDocument.AppendModelToNavisworks, whose result and error pass straight back to
        /// Base.
        /// </summary>
        static class AppendModelToNavisworks
        {
            const string NAME = "AppendModelToNavisworks";

            static public SelriLia.Command.I Create()
            {
                return new Concrete();
            }

            class Concrete : Base
            {
                System.String mNameOfModel;

                /// <summary>
                /// The argument declared in vInitialize is spelled exactly like this property, the
                /// same shape that every command here uses.
                /// </summary>
                [SelriLia.Command.PropertyAttribute(false)]
                public string NameOfModel
                {
                    get { return mNameOfModel; }
                    set { mNameOfModel = value; }
                }

                public Concrete() : base(NAME) { }

                protected override bool vExecuteCommand(NavisworksDocument iDocument, out string oErrorString)
                {
                    return iDocument.AppendModelToNavisworks(mNameOfModel, out oErrorString);
                }

                protected override void vInitialize()
                {
                    var s = CreateSignature();
                    s.AddArg("NameOfModel");
                }
            }
        }

        /// <summary>
        /// Appends every file listed in a text file, one path per line, to the current document,
        /// and stops at the first failure.
        /// </summary>
        static class AppendRCScansToNavisworks
        {
            const string NAME = "AppendRCScansToNavisworks";
            public static I Create()
            {
                return new Concrete();
            }

            class Concrete : Base
            {
                [PropertyAttribute(false)]
                public string RCScanListFilePath
                {
                    get { return mRCScanListFilePath; }
                    set { mRCScanListFilePath = value; }
                }
                System.String mRCScanListFilePath;

                public Concrete() : base(NAME) { }

                protected override bool vExecuteCommand(NavisworksDocument iDocGuaranteedToBeNonNull, out string oErrorString)
                {
                    bool result = false;
                    oErrorString = null;
                    // A null or missing list path makes File.Exists return false, so the command
                    // fails with "The list doesn't exist."
                    if (System.IO.File.Exists(mRCScanListFilePath))
                    {
                        string[] fileNames = System.IO.File.ReadAllLines(mRCScanListFilePath);

                        // A non-empty array guarantees the loop runs at least once, so result is
                        // always set inside it; an empty file fails with its own message.
                        if (fileNames.Length != 0)
                        {
                            // Example: for a list of three paths whose second does not exist, the
                            // first is appended, then the command fails with that second path plus
                            // " doesn't exist.", and the third is never tried; nothing here
                            // removes the first append. A blank line also fails File.Exists and
                            // stops the loop.
                            foreach (string fileName in fileNames)
                            {
                                if (System.IO.File.Exists(fileName))
                                {
                                    // Each append overwrites oErrorString, so after the loop it
                                    // holds whatever the last append returned.
                                    result = iDocGuaranteedToBeNonNull.AppendModelToNavisworks(fileName, out oErrorString);
                                }
                                else
                                {
                                    result = false;
                                    oErrorString = fileName + " doesn't exist.";
                                    CONTRACTS.Fail(oErrorString);
                                }

                                // exit immediately if append fails
                                if (!result)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            result = false;
                            oErrorString = "The selected-model list is empty.";
                            CONTRACTS.Fail(oErrorString);
                        }
                    }
                    else
                    {
                        result = false;
                        oErrorString = "The list doesn't exist.";
                        CONTRACTS.Fail(oErrorString);
                    }
                    return result;
                }

                protected override void vInitialize()
                {
                    var s = CreateSignature();
                    s.AddArg("RCScanListFilePath");
                }
            }
        }

        /// <summary>
        /// Saves the current document under NameOfProject through SaveNavisworksDocumentAs; unlike
        /// the other command classes, it is public.
        /// </summary>
        public static class SaveNavisworksProjectAs
        {
            const string NAME = "SaveNavisworksProjectAs";

            static public SelriLia.Command.I Create()
            {
                return new Concrete();
            }

            class Concrete : Base
            {
                System.String mNameOfProject;

                [SelriLia.Command.PropertyAttribute(false)]
                public string NameOfProject
                {
                    get { return mNameOfProject; }
                    set { mNameOfProject = value; }
                }

                public Concrete() : base(NAME) { }

                protected override bool vExecuteCommand(NavisworksDocument iDocument, out string oErrorString)
                {
                    return iDocument.SaveNavisworksDocumentAs(mNameOfProject, out oErrorString);
                }

                protected override void vInitialize()
                {
                    var s = CreateSignature();
                    s.AddArg("NameOfProject");
                }
            }
        }

        /// <summary>
        /// Reads a list file, one model path per line, and hands all the lines to the document in a
        /// single SelectAListOfModelsInNavisworks call.
        /// </summary>
        static class SelectAListOfModelsInNavisworks
        {
            const string NAME = "SelectAListOfModelsInNavisworks";
            public static I Create()
            {
                return new Concrete();
            }

            class Concrete : Base
            {
                [PropertyAttribute(false)]
                public string ListOfModelsFilePath
                {
                    get { return mListOfModelsFilePath; }
                    set { mListOfModelsFilePath = value; }
                }
                System.String mListOfModelsFilePath;

                public Concrete() : base(NAME) { }

                protected override bool vExecuteCommand(NavisworksDocument iDocGuaranteedToBeNonNull, out string oErrorString)
                {
                    bool result = false;
                    oErrorString = null;

                    if (System.IO.File.Exists(mListOfModelsFilePath))
                    {
                        string[] fileNames = System.IO.File.ReadAllLines(mListOfModelsFilePath);

                        if (fileNames.Length != 0)
                        {
                            // Unlike AppendRCScansToNavisworks, no line is checked with
                            // File.Exists here; every line, blank ones included, goes to the
                            // document, which decides the result.
                            result = iDocGuaranteedToBeNonNull.SelectAListOfModelsInNavisworks(fileNames, out oErrorString);
                        }
                        else
                        {
                            result = false;
                            oErrorString = "The list is empty.";
                            CONTRACTS.Fail(oErrorString);
                        }
                    }
                    else
                    {
                        result = false;
                        oErrorString = "The list doesn't exist.";
                        CONTRACTS.Fail(oErrorString);
                    }

                    return result;
                }

                protected override void vInitialize()
                {
                    var s = CreateSignature();
                    s.AddArg("ListOfModelsFilePath");
                }
            }
        }

        /// <summary>
        /// Selects the loaded model that matches NameOfModel, through SelectLoadedModelWithPath.
        /// </summary>
        static class SelectModelInNavisworks
        {
            const string NAME = "SelectModelInNavisworks";

            static public SelriLia.Command.I Create()
            {
                return new Concrete();
            }

            class Concrete : Base
            {
                System.String mNameOfModel;

                [SelriLia.Command.PropertyAttribute(false)]
                public string NameOfModel
                {
                    get { return mNameOfModel; }
                    set { mNameOfModel = value; }
                }

                public Concrete() : base(NAME) { }

                protected override bool vExecuteCommand(NavisworksDocument iDocument, out string oErrorString)
                {
                    return iDocument.SelectLoadedModelWithPath(mNameOfModel, out oErrorString);
                }

                protected override void vInitialize()
                {
                    var s = CreateSignature();
                    s.AddArg("NameOfModel");
                }
            }
        }
    }
}
