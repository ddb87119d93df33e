/*
 * Runs a named button command against the active Navisworks document. Execute finds the product's
 * host view model whose binding accepts the stored name, may register the active document with the
 * product, then runs the command in a document transaction if the product enables Navisworks.
 * CanBeExecuted offers the same enablement check without running anything.
 */
namespace NavisWorksPlugin.SharedCode
{ 
  using Autodesk.Navisworks.Api;
  using SelriLia;
  using ValneZa;
  using NavisWorksServices;
  
  /// <summary>
  /// Handles various aspects of executing a button press
  /// </summary>
  internal class NavisworksButtonPressExecutioner
  {
    private string name;

    private NavisworksButtonPressExecutioner(string name)
    {
      this.name = name;
    }

    /// <summary>
    /// The name given here is the command name every later Execute call matches against.
    /// </summary>
    public static NavisworksButtonPressExecutioner Create(string name)
    {
      return new NavisworksButtonPressExecutioner(name);
    }
    
    public void Execute(Product.I iProduct)
    {
      ApplicationController.SingletonInstance.AddView(new FormView());
      
      Document currentHostDocument = Autodesk.Navisworks.Api.Application.ActiveDocument;
      var hostViewModels = iProduct.GetHostViewModels();
      ViewViewModelBindingFactory.I bindingFactory = HostExecutionBinderFactory.Create();

      ViewViewModelBinder.I theButtonViewModelBinder = null;
      bool matchFound = false;
      // The first view model whose binding accepts the name wins, and the loop stops there, so
      // theButtonViewModelBinder keeps that binding for the transaction below.
      foreach (var keyValue in hostViewModels)
      {
        theButtonViewModelBinder = keyValue.Value.ViewModel.CreateBinding(bindingFactory);
        if (theButtonViewModelBinder.IsNameValid(name, null))
        {
          if (keyValue.Value.ShouldLoadHostDocument())
          {
            iProduct.AddHostDocument(new NavisworksDocument(currentHostDocument, iProduct));
          }
          matchFound = true;
          break;
        }
      }
      
      CONTRACTS.Assert(matchFound, "Command Name not found!");          
      if (CanBeExecutedInternal(iProduct, true))
      {
        // The transaction is named after the binding and is committed only after Execute returns,
        // so an exception skips the commit.
        using (var transaction = currentHostDocument.BeginTransaction(theButtonViewModelBinder.GetName()))
        {
          theButtonViewModelBinder.Execute(name, null);
          transaction.Commit();
        }
      }
      else
      {
        ApplicationController.SingletonInstance.DisplayMessage("Command was not executed.");
      }
    }

    private static bool CanBeExecutedInternal(Product.I iProduct, bool iShowMessages)
    {
      return ((Product.IRO)iProduct).IsHostApplicationEnabled(ApplicationController.HostApplication.Navisworks, iShowMessages);
    }

    internal bool CanBeExecuted(Product.I product, bool iShowMessages)
    {
      return CanBeExecutedInternal(product, iShowMessages);
    }
  }
}
