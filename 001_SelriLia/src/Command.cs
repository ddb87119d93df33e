/*
 * Defines a reflection-driven command framework in which argument lists are bound to a command's
 * properties before the command runs. A command derived from Base scans its public properties for
 * command attributes when it is constructed and registers each one by name. Its vInitialize then
 * creates signatures that list property names in argument order. TrySetArgs tries the signatures
 * in creation order, and the first one whose argument count fits and whose values all convert sets
 * those properties by reflection. Execute then runs vExecute only if vIsLicensedToExecute agrees,
 * and wraps the stored return value in a Result. Manager builds commands by name and hands each
 * one its logger, while Dynamic wraps plain delegates as commands without using attributes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System;
using System.IO;


namespace SelriLia
{
//-------------------------------------------main class Command
public
static
class
Command
{
//-------------------------------------------interface I
public
interface
I
:
    Command.IRO,
    Named.IRO
{
//-------------------- TrySetArgs
    bool
    TrySetArgs(
        IReadOnlyList<WeakValue.I> iArgList
        );

//-------------------- Execute
    Command.Result.IRO
    Execute();
    
//-------------------- SetLogger
    void
    SetLogger(
        Logger.I iLogger
        );
    }

//-------------------------------------------interface IRO
public
interface
IRO
{
}

//---------------------------------------------------public methods
//---------------- CreateFunction
public
delegate
Command.I
CreateFunction();

//-------------------------------------------class Base
public
abstract
class
Base
:
    Command.I,
    Command.IRO
{
//---------------- constructor
public
Base(
    string name
    )
{
    // The name is assigned before Initialize, so Name is already usable inside vInitialize;
    // Initialize runs from this base constructor, so a derived class's constructor body has not
    // yet run when vInitialize is called, though its field initializers have.
    mNameMixin = Named.Create(name);
    Initialize();
}

//---------------- Name
public
string
Name{get{return(mNameMixin.Name);}}

//---------------- Initialize
internal
void
Initialize()
{
    // Attributes must be processed first, because the signatures built in vInitialize look up
    // property names in mCommandProperties and report an unknown property if nothing is registered
    // yet.
    ProcessAttributes();
    vInitialize();
}

    protected static void SetLoggerFileName(string logFile)
    {
    }

//---------------------------------------------------Logger Tools
//---------------- LogMessageToOutputLogger
protected
void
LogMessageToOutputLogger(
    string iMessage
    )
{
    // Requires a non-null logger; use IsOutputLoggerNull to check first, because SetLogger accepts
    // null and a command built by the manager gets the manager's logger, which starts out null.
    mLogger.Log(iMessage);
}

//---------------- IsOutputLoggerNull
protected
bool
IsOutputLoggerNull()
{
    if(null == mLogger)
    {
        return(true);
    }
    else
    {
        return(false);
    }
}
    

//---------------------------------------------------Args
//---------------- SetArgs
public
bool
TrySetArgs(
    IReadOnlyList<WeakValue.I> iArgList
    )
{
    // With no signatures the loop never runs and the result is false.
    bool returnv = false;
    // Signatures are tried in the order CreateSignature made them, and the first that accepts the
    // list wins; a signature that fails partway leaves any properties it already set with their
    // new values.
    foreach(Command.Signature.I sig in mSignatures)
    {
        returnv = sig.TrySetArgsOnCommand(iArgList);
        if(returnv)
        {
            break;
        }
    }
    return(returnv);
}

//---------------- SetReturnValue
protected
void
SetReturnValue(
    object val
    )
{
    // The value stays until it is set again, so Execute wraps null if it was never set, or the
    // previous run's value if vExecute does not set a new one.
    mReturnValue = val;
}

//---------------- ReturnsVoid
public
void
ReturnsVoid()
{
}

//---------------- Execute
public
Command.Result.IRO
Execute()
{
    // When the license check fails, vExecute is skipped but a result is still returned, wrapping
    // whatever return value is already stored.
    if(IsLicensedToExecute())
    {        
        vExecute();
        return(Command.Result.Create(mReturnValue));
    }
    else
    {
        return(Command.Result.Create(mReturnValue));
    }
}

//---------------- IsLicensedToExecute
private
bool
IsLicensedToExecute()
{
    return(vIsLicensedToExecute());
}
//---------------------------------------------------protected methods
//---------------- CreateSignature
protected
Command.Signature.I
CreateSignature()
{
    // The signature shares this command's property manager so AddArg can resolve names, and adding
    // it here fixes its place in the order TrySetArgs tries.
    Command.Signature.I theSig = Command.Signature.Create(mCommandProperties);
    mSignatures.Add(theSig);
    return(theSig);
}

//---------------- SetLogger
protected
void
SetLogger(
    Logger.I iLogger
    )
{
    mLogger = iLogger;
}
    
//---------------------------------------------------internal methods
#region Command.I Implementation
//---------------- SetLogger
void
Command.I.SetLogger(
    Logger.I iLogger
    )
{
    // The interface implementation assigns directly without a null check, so the manager's null
    // logger is stored as is.
    mLogger = iLogger;
}
#endregion

//---------------------------------------------------Private methods
//---------------- ProcessAttributes
private
void
ProcessAttributes()
{
    // GetProperties() without flags returns only public properties, so attributes on non-public
    // properties are never registered, although a public property may still have a private setter.
    foreach(PropertyInfo prop in GetType().GetProperties())
    {
        ProcessAttribute(prop);
    }
}

//---------------- ProcessAttribute
private
void
ProcessAttribute(
    PropertyInfo    prop
    )
{
    // Each attributed property is wrapped in a Command.Property bound to this command and added
    // under its property name.
    bool foundOne = false;
    // Only the command attributes on the property, inherited ones included, are taken by this loop.
    foreach( Command.PropertyAttribute.I attrib in prop.GetCustomAttributes(true).OfType<Command.PropertyAttribute.I>() )
    {
        // A second attribute on the same property trips this assertion; if execution continues,
        // the property is added again under the same name.
        CONTRACTS.Assert(!foundOne, "More than one property attribute attached.");    
        Command.Property.I cmdProp = Command.Property.Create(this, prop, attrib);
        mCommandProperties.Add(cmdProp);
        foundOne = true;
    }       
}

#region Fields
//---------------- inject dependencies
private
Named.IRO
mNameMixin;

//---------------- locals    
    private object mReturnValue;
    
    //---------------- properties
    private Property.Manager.I mCommandProperties = Property.Manager.Create();
    //---------------- signatures
    private List<Command.Signature.I> mSignatures = new List<Command.Signature.I>();

    //---------------- log
    private Logger.I mLogger = Logger.Create();

//---------------------------------------------------------abstract functions
//---------------- vInitialize
protected
abstract
void
vInitialize();
    
//---------------- vExecute
protected
abstract
void
vExecute();

    //---------------- vIsLicensedToExecute
    protected
    abstract
    bool
    vIsLicensedToExecute();
#endregion
}

//------------------------------------------------------------class Constructor
public
static
class
Constructor
{
//---------------- Create
public
static
Constructor.I
Create(
    Func<Command.I>     commandCreator,
    List<WeakValue.I>   argumentList
    )
{
    // Only pairs a creator delegate with an argument list; neither is invoked here.
    return(new Concrete(commandCreator, argumentList));
}

//-------------------interface I
public
interface
I
:
    Constructor.IRO
{
    List<WeakValue.I> ArgsToSet { get; set; }

    Func<Command.I> CommandCreator { get; set; }
}

//-------------------interface IRO
public
interface
IRO
{
}

//-------------------- class Concrete
private
class
Concrete
:
    Constructor.I
{
//-------------------- constructor
public
Concrete(
    Func<Command.I>     commandCreator,
    List<WeakValue.I>   argumentList
    )
{
    // Both references are stored as given, so later changes the caller makes to the list are
    // visible through ArgsToSet.
    mCommandCreator = commandCreator;
    mArgumentList   = argumentList;
}

//-------------------- ArgsToSet
public
List<WeakValue.I>
ArgsToSet
{
    get{return(mArgumentList);}
    set{mArgumentList = value;}
}

//-------------------- CommandCreator
public
Func<Command.I>
CommandCreator
{
    get{return(mCommandCreator);}
    set{mCommandCreator = value;}
}

#region Fields
//-------------------- locals
    private List<WeakValue.I>   mArgumentList;
    private Func<Command.I>     mCommandCreator;
#endregion
}
}//-----------------end of class Constructor

//------------------------------------------------------------class Dynamic
public
static
class
Dynamic
{
//---------------- Create
public
static
Dynamic.I
Create(
    string           iScriptingName, 
    Func<Object>     iCommandFunc,
    Func<IReadOnlyList<WeakValue.I>, bool>  iTrySetArgsFunc
    )
{    
    // The delegates take the place of a subclass: one produces the return value and the other
    // decides whether an argument list is accepted.
    return(new ConcreteDynamic(iScriptingName, iCommandFunc, iTrySetArgsFunc));
}
    
//-------------------interface I
public
interface I
:
    Dynamic.IRO,
    Command.I
{
}

//-------------------interface IRO
public
interface
IRO
:
    Command.IRO
{
}

//-------------------- class ConcreteDynamic
private
class
ConcreteDynamic
:
    Command.Dynamic.I
{
//-------------------- constructor
public
ConcreteDynamic(
    string           iScriptingName, 
    Func<Object>     iCommandFunc,
    Func<IReadOnlyList<WeakValue.I>, bool>  iTrySetArgsFunc
    )
{
    mName             = iScriptingName;
    mCommandFunc      = iCommandFunc;
    mTrySetArgsFunc   = iTrySetArgsFunc;
}

//-------------------- Name
public
string
Name{get{return(mName);}}

//-------------------- Execute
public
    Command.Result.IRO
    Execute()
    {
        // Unlike Base, there is no license check; a delegate that already returns a Result.I is
        // passed through Result.Create unchanged.
        Object result = mCommandFunc();
        return(Command.Result.Create(result));
    }
    
//-------------------- TrySetArgs
    public
    bool
    TrySetArgs(
        IReadOnlyList<WeakValue.I> iArgList
        )
    {
        // A rejected argument list trips the assertion and false is still returned.
        bool ret = mTrySetArgsFunc(iArgList);
        CONTRACTS.Assert(ret, "Problem setting args");
        return(ret);
    }

//-------------------- SetLogger
    public
    void
    SetLogger(
        Logger.I iLogger
        )
    {
        // Unlike Base, a null logger is refused and the previous one is kept.
        if(null != iLogger)
        {
            mLogger = iLogger;
        }
        else
        {
            CONTRACTS.Fail("Logger to set is null.");
        }
    }
   
#region Fields
//-------------------- locals
    private string                              mName;
    private Func<object>                        mCommandFunc;
    private Func<IReadOnlyList<WeakValue.I>, bool> mTrySetArgsFunc;
    
//-------------------- logging
    private Logger.I                            mLogger;
#endregion
}
}//-----------------end of class Dynamic

//-------------------------Manager
public
static
class
Manager
{
//-------------------------------------------interface I
public
interface
I
:
    Manager.IRO
{
//------------------------------------Add()
    void
    Add(
        CreateFunction             createDelegate,
        bool?                      replaceIfPossible = null            
        );

    /// <summary>
    /// A relative or blank path is refused and the current logger is left in place.
    /// </summary>
    void SetLoggerFileName(string logFile);

    /// <summary>
    /// The callback receives the name of each command whose registration is announced by Add.
    /// </summary>
    void
    SetOnNewCommandRegistered(
        Action<string>    createAndSetBinding
        );
        
//------------------------------------Clear()
    void
    Clear();
}

//-------------------------------------------Manager.IRO
public
interface
IRO
{
//---------------- CreateCommand
    Command.I
    CreateCommand(
        string commandName 
        );

//---------------- GetCommandNames
    ICollection<string> GetCommandNames();

    /// <summary>
    /// Returns null until SetLoggerFileName has succeeded at least once.
    /// </summary>
    Logger.I GetLogger();
}

//---------------------------------------------------factory methods
//---------------- Create
public
static
Manager.I
Create()
{
    return(new Manager.Concrete());
}

//-------------------------------------------class Concrete
private
class
Concrete
:
    Manager.I
{
//---------------- constructor
public
Concrete()
{
}

//------------------------------------------------------------Manager.IRO
//---------------- CreateCommand
public
Command.I
CreateCommand(
    string commandName 
    )
{
    // The current logger is passed to every command created here, so commands created before a log
    // file is set receive null.
    Command.I ret = mCommandCreateFunctions.InvokeCreate(commandName);
    ret.SetLogger(mLogger);
    return(ret);
}

    //---------------- Add
    public
    void
    Add(
        CreateFunction                  createFunction,
        bool?                           replaceIfPossible = null
        ) 
    {
        // Adapts the caller's delegate to the dictionary's own delegate type by wrapping its
        // Invoke method.
        CreateFunctionDictionary<Command.I>.CreateFunction cf = 
            new CreateFunctionDictionary<Command.I>.CreateFunction(createFunction.Invoke);            
            mCommandCreateFunctions.Add(cf, replaceIfPossible);
  
    // only registers if it wasn't a replace operation
    if(replaceIfPossible != null)
    {
        // The flag decides the callback: null or false announce the command, true never does,
        // whether or not an existing entry was actually replaced; for example Add(f) and Add(f,
        // false) both call the callback, Add(f, true) does not.
        if(replaceIfPossible == false)
        {
            UseCallBackToRegisterCreateFunction(cf);
        }
    }
    else //always register
    {
        UseCallBackToRegisterCreateFunction(cf);
    }
    }

//---------------- UseCallBackToRegisterCreateFunction
private
void
UseCallBackToRegisterCreateFunction(
    CreateFunctionDictionary<Command.I>.CreateFunction    cf
    )
{
    // With no callback set nothing is created, so registering costs no command instance.
    if(null != mOnNewCommandRegisteredCallBack)
    {
        if(null != cf)
        {
            // A full command is built just to read its Name, so its constructor runs here,
            // including the attribute scan and vInitialize.
            Command.I newCommand = cf.Invoke();
            if(null != newCommand)
            {
                // register it with the app dynamically
                mOnNewCommandRegisteredCallBack.Invoke(newCommand.Name);
            }
            else
            {
                CONTRACTS.Fail("command to set was null after creation.");
            }
        }            
    }
} 


//---------------- GetCommandNames
    public
    ICollection<string> GetCommandNames()
    {
        return(mCommandCreateFunctions.GetCommandNames());
    }
    
//---------------- SetLoggerFileName
    public
    void
    SetLoggerFileName(
        string  logFile
        )
    {
    // Each successful call builds a new logger; commands created earlier keep a reference to the
    // logger they were given.
    if(!string.IsNullOrWhiteSpace(logFile))
    {            
        // Only an absolute path is accepted, so "C:\logs\run.txt" passes and "logs\run.txt" is
        // refused.
        if(Path.IsPathRooted(logFile))
        {
            mLogger = Logger.Create();
            mLogger.SetLogfile(logFile);
        }
        else
        {
            CONTRACTS.Fail("filename is not an absolute path");
        }
    }
    else
    {
        CONTRACTS.Fail("filename is invalid");
    }
}

    // get logger
    public
    Logger.I GetLogger()
    {
        return(mLogger);
    }
//---------------------------------------------------public methods
    //---------------- SetOnNewCommandRegistered
    public
    void
    SetOnNewCommandRegistered(
        Action<string>    createAndSetBinding
        )
    {
        // Replaces any earlier callback; null turns the announcements off.
        mOnNewCommandRegisteredCallBack = createAndSetBinding;
    }

    //---------------- Clear
    public
    void
    Clear()
    {
        // Only the create functions are removed; the logger and the callback stay as they are.
        mCommandCreateFunctions.Clear();
    }

#region Fields
//---------------- subordinates
        private CreateFunctionDictionary<Command.I>.I mCommandCreateFunctions = CreateFunctionDictionary<Command.I>.Create();

    //---------------- log
        private Logger.I mLogger = null;

    //---------------- binding
        private Action<string>   mOnNewCommandRegisteredCallBack;   
#endregion
}// end of class Manager.Concrete
}//-----------------end of class Manager

//-------------------class PropertyAttribute
public
class
PropertyAttribute
:
    Attribute,
    PropertyAttribute.I
{
//---------------- constructor
public
PropertyAttribute(
        bool optional = false
        )
{
    // Defaults to false, so an attribute written without an argument marks a required argument.
    mIsOptional = optional;
}

public
interface I
{
    bool IsOptional { get; }
}

//---------------- IsOptional
public
bool
IsOptional { get { return (mIsOptional); } }

#region Fields
//---------------- locals
private
bool
mIsOptional;
#endregion
}

//-------------------class Property
public
static
class
Property
{
//-------------------interface I
public
interface
I
:
    Property.IRO
{
    //----------------Name
        string Name { get; }

    //----------------IsOptional
        bool IsOptional { get; }

    //----------------TrySet
        bool TrySetFrom(WeakValue.I argValue);
}

//-------impl interface IRO
public
interface
IRO
{
}

#region internal factory methods
//--------------------- Create
internal
static
Property.I
Create(
    Command.I       owner,
    PropertyInfo    prop,
    PropertyAttribute.I    attrib
    )
{
    // The owner is the command whose setter TrySetFrom invokes.
    return(new Concrete(owner, prop, attrib));
}        
#endregion

//-------------------class Manager
public
static
class
Manager
{
//-------------------Manager.I
public
interface
I
:
    Manager.IRO
{
    //---------------- Add
        void
        Add(
            Property.I    theCommandProperty
            );
}

//-------------------Manager.IRO
public
interface
IRO
{
    //----------------TryGetValue
        bool
        TryGetValue(
            string propertyName,
            out Property.I prop
            );
}

//---------------- factory methods
//---------------- Create
public
static
Manager.I
Create()
{
    return(new Concrete());
}

//-------------------Concrete
private
class
Concrete
:
    Manager.I
{
//---------------- constructor
public
Concrete()
{
}

//---------------- Add
    public
    void
    Add(
        Property.I    theCommandProperty
        )
    {
        // Keyed by exact property name with the default case-sensitive comparer; Dictionary.Add
        // throws if the same name is added twice.
        mProperties.Add(theCommandProperty.Name, theCommandProperty);
    }

//----------------TryGetValue
    public
    bool
    TryGetValue(
        string propertyName,
        out Property.I prop
        )
    {
        return(mProperties.TryGetValue(propertyName, out prop));
    }

#region Fields
//----------------local members
    private
    Dictionary<string, Property.I>
    mProperties = new Dictionary<string, Property.I>();
#endregion
}
}//-------------------end of class Manager

//-------------------Concrete
private
class
Concrete
:
    Property.I
{
//---------------- constructor
internal
Concrete(
    Command.I owner,
    PropertyInfo propInfo,
    PropertyAttribute.I attrib
    )
{
    mOwner      = owner;
    mInfo       = propInfo;
    mAttrib     = attrib;
}

//-------------------public methods
//-------------------Name
    public
    string
    Name{get{return(mInfo.Name);}}

//-------------------IsOptional
    public
    bool
    IsOptional{get{return(mAttrib.IsOptional);}}
    
//-------------------TrySet()
    public
    bool
    TrySetFrom(
        WeakValue.I argValue
    )
{
    // Dispatches on the property's type: double, string and int convert into typed locals, and any
    // other type is first cast, then converted into a new default instance.
    bool ret;
    // The setter is invoked by reflection with this single-element array as its argument list.
    object[] obA = new object[1];
    
    // Needs a public getter, since GetGetMethod() without arguments returns null for a non-public
    // one.
    Type theReturnType = mInfo.GetGetMethod().ReturnType;
    
    // These locals serve both as type probes for the comparisons and as ref targets for the
    // conversions.
    double d = 0;
    string s = ""; 
    int i = 0;
    
    if(theReturnType == d.GetType())
    {
        // need to cast or interpret
        ret = argValue.TryConvertTo(ref d);
        // If the direct conversion fails, the value is read as an int and widened, for example 3
        // becomes 3.0. A value that is no int either fails, so other signatures are tried.
        if(!ret && argValue.AsA(typeof(int)) is int id)
        {
            d = id;
            ret = true;
        }
        // The array is filled even on failure, but the setter below runs only when ret is true.
        obA[0] = d;
    }
    else if(theReturnType == s.GetType())
    {
        ret = argValue.TryConvertTo(ref s);
        obA[0] = s;
    }
    else if(theReturnType == i.GetType())
    {
        ret = argValue.TryConvertTo(ref i);
        obA[0] = i;
    }
        // all other types
    else
    {
        //-------------------try cast first
        object val = argValue.AsA(theReturnType);
        // A successful cast is taken as is, with no conversion.
        if(val != null)
        {
            ret = true;
        }
            // if not castable, try convert to it
        else if(null == val && !theReturnType.IsInterface)
        {
            // Needs a type that Activator can build without arguments, such as a value type or a
            // class with a public parameterless constructor; interfaces are excluded above because
            // they cannot be instantiated.
            val = Activator.CreateInstance(theReturnType);
            ret = argValue.TryConvertTo(ref val);
        }
        else
        {
            ret = false;
        }

        // A conversion that reports success but leaves val null is treated as failure, so the
        // setter is never called with null from this branch.
        if(ret == true)
        {
            if(null != val)
            {
                obA[0] = val;
            }
            else
            {
                CONTRACTS.Fail("not successful");
                ret = false;
            }
        }
    }

    if(ret)
    {
        // The setter runs only after a value converted successfully, so a failed argument leaves
        // the property unchanged.
        MethodInfo m = mInfo.GetSetMethod(true); // need true to set on private setter
        m.Invoke(mOwner, obA);
    }

    return(ret);
}

#region Fields
//----------------local members
    private
    Command.I
    mOwner;

    private
    PropertyInfo
    mInfo;

    private
    PropertyAttribute.I
    mAttrib;
#endregion
}

}//-------------------end of class Property


//-------------------class Result
public
static
class
Result
{
//-------------------impl interface I
public
interface
I
:
    Result.IRO
{
}

//-------------------impl interface IRO
public
interface
IRO
{
    object ReturnValue { get; }
}

//---------------- factory methods
//---------------- Create
public
static
Result.I
Create(
    object iReturnValue
    )
{
    // Passing in an existing result returns that same object, so Create(Create(5)) has ReturnValue
    // 5 rather than a nested result.
    Result.I theRet = iReturnValue as Result.I;
    if(null == theRet)
    {
        theRet = new Concrete(iReturnValue);
    }
    return(theRet);
}

    /// <summary>
    /// Each access builds a new result whose ReturnValue is a plain message string,
    /// indistinguishable by type from a command that returns a string.
    /// </summary>
    public static Command.Result.IRO COMMAND_NOT_FOUND { get { return (Command.Result.Create("Command not found.")); } }

    public static Command.Result.IRO NO_SIGNATURE { get { return (Command.Result.Create("Invalid argument list.")); } }

#region concrete
//-------------------concrete
private
class
Concrete
:
    Command.Result.I
{
//--------------constructor
public
Concrete(
    object returnValue
    )
{
    mReturnValue = returnValue;
}

public
object ReturnValue { get { return (mReturnValue); } }

#region Fields
private
object
mReturnValue;
#endregion
}
#endregion
}


//-------------------class Signature
public
static
class
Signature
{
//-------------------impl interface I
public
interface
I
:
    Signature.IRO
{
//-------------------AddArg()
    void
    AddArg(
        string    propertyName
    );
}

//-------------------impl interface IRO
public
interface
IRO
{
//-------------------TrySetArgsOnCommand()
    bool
    TrySetArgsOnCommand(
        IReadOnlyList<WeakValue.I> iArgList
    );
}

#region Factory methods
//-------------------Create
public
static
Command.Signature.I
Create(
    Command.Property.Manager.IRO  properties
    )
{
    return(new Concrete(properties));
}
#endregion

//-------------------class Concrete
private
class
Concrete
:
    Command.Signature.I
{
//-------------------constructor
public
Concrete(
    Command.Property.Manager.IRO properties
    )
{
    // This is the owning command's property manager, used by CreateArg to resolve names.
    mProperties = properties;
}

//-------------------inherited from IRO
//-------------------TrySetArgsOnCommand
    public
    bool
    TrySetArgsOnCommand(
        IReadOnlyList<WeakValue.I> iArgList
    )
{
    // The count check runs first, so mArgs[count] below always has an index in range.
    if(!ArgCountIsCompatible(iArgList))
    {
        return(false);
    }
    
    bool ret = true;
    int count = 0;
    foreach(WeakValue.I val in iArgList)
    {
        Command.Signature.Argument.I theArgToCheck = mArgs[count];  
        // The first argument that fails to convert stops the loop; properties set by earlier
        // arguments keep their new values.
        ret = theArgToCheck.TrySetFrom(val);
        if(!ret)
        {
            break;
        }
        count++;
    }
    
    // An empty list is accepted only when every argument is optional, for example a signature with
    // no arguments at all.
    return(ret);        
}

//---------------- AddArg
public
void
AddArg(
    string    propertyName
    )
{
    // Arguments take their position from the order of AddArg calls, so the first call binds to the
    // first value of the list.
    Command.Signature.Argument.I arg = CreateArg(propertyName);
    CheckForOptionalArguments(arg);
    mArgs.Add(arg);
}

//---------------- CheckForOptionalArguments
private
void
CheckForOptionalArguments(
    Command.Signature.Argument.I    arg
    )
{
    // The check runs only while contracts are on; once an optional argument has been added, any
    // later required one fails, so adding required a, optional b, required c fails at c.
    if(CONTRACTS.ON)
    {
        // optional properties must be at the end
        if(arg.IsOptional)
        {
            mHasAtLeastOneOptionalArgument = true;
        }

        if(mHasAtLeastOneOptionalArgument && !arg.IsOptional)
        {
            CONTRACTS.Fail("optional arguments must be at the end");
        }
    }
}

//---------------- CreateArg
private
Command.Signature.Argument.I
CreateArg(
    string    propertyName
    )
{
    Command.Signature.Argument.I ret = null;
    
    Command.Property.I theProp;
    // The name must match the property name exactly, including case.
    if(mProperties.TryGetValue(propertyName, out theProp))
    {
        ret = Command.Signature.Argument.Create(theProp);
    }
    else
    {
        CONTRACTS.Fail("unknown command property.");
    }
    
    return(ret);
}

//---------------- ArgCountIsCompatible
private
bool
ArgCountIsCompatible(
        IReadOnlyList<WeakValue.I> iArgList
        )
{
    // For required a, required b and optional c, minNum is 2 and maxNum is 3, so lists of 2 or 3
    // values pass and lists of 1 or 4 are rejected.
    int minNum     = GetMinimumValueOfArguments();
    int maxNum     = GetMaximumValueOfArguments();
    int currentNum = iArgList.Count;
    
    if(currentNum < minNum)
    {
        return(false);
    }
    else if(currentNum > maxNum)
    {
        return(false);
    }
    return(true);
}

//---------------- GetMaximumValueOfArguments
private
int
GetMaximumValueOfArguments()
{
    return(mArgs.Count);
}

//---------------- GetMinimumValueOfArguments
private
int
GetMinimumValueOfArguments()
{
//---------------- if the args aren't optional, then count them
    int ret = 0;
    foreach(Command.Signature.Argument.I arg in mArgs)
    {
        if(!arg.IsOptional)
        {
            ret++;
        }
    }
    return(ret);
}

#region Fields
//---------------- locals
private
Command.Property.Manager.IRO   mProperties;

private
List<Command.Signature.Argument.I>  mArgs = new List<Command.Signature.Argument.I>();

/// <summary>
/// Only updated while CONTRACTS.ON is true, so it stays false when contracts are off.
/// </summary>
private
bool    mHasAtLeastOneOptionalArgument = false;
#endregion
}

//-------------------class Argument
private
static
class
Argument
{
//-------------------impl interface I
public
interface
I
:
    Command.Signature.Argument.IRO
{
//-------------------TrySetFrom()
    bool
    TrySetFrom(
        WeakValue.I argValue
    );
}

//-------------------impl interface IRO
public
interface
IRO
{
    bool IsOptional { get; }
}

#region factory methods
//---------------- Create
public
static
Command.Signature.Argument.I
Create(
    Command.Property.I     prop
    )
{
    return(new Concrete(prop));
}
#endregion

//-------------------concrete
private
class
Concrete
:
    Command.Signature.Argument.I
{
//---------------- constructor
public
Concrete(
    Command.Property.I     prop
    )
{
    mBoundProperty = prop;
}

//-------------------IsOptional
    public
    bool
    IsOptional { get { return (mBoundProperty.IsOptional); } }
    
//-------------------TrySetFrom()
    public
    bool
    TrySetFrom(
        WeakValue.I     argValue
    )
{
    // The same property can be bound by arguments in several signatures, and each one sets it
    // through this shared object.
    return(mBoundProperty.TrySetFrom(argValue));
}

#region Fields
//----------------local members
private
Command.Property.I
mBoundProperty;
#endregion
}
}//-------------------end of class Argument
}//-------------------end of class Signature

}//-----------------end of class Command
}
