/*
 * Shows modal message boxes and custom dialogs and turns the button the user pressed into booleans
 * returned through out parameters. Standard prompts go through MessageBox, which returns a
 * DialogResult that two private helpers map to true or false. The custom dialogs with a checkbox
 * or a contact button are shown modally, their checkbox state is read once they close, and then
 * they are disposed.
 */
using System;
using System.Windows.Forms;


namespace SelriLia
{
//----------------------------------------------------------------------------------main class: PopupMessenger
    public
    static class PopupMessenger
    {
//----------------------------------------------------------------------------------ShowSimpleDialog
    public
    static
    void
    ShowSimpleDialog(
        MessageLocalized.I message,
        string applicationName
        )
    {
        // The localized message is turned into its display string and shown through the plain
        // overload.
        ShowSimpleDialog(message.GetDisplayMessage(), applicationName);
    }

//----------------------------------------------------------------------------------ShowSimpleDialog
    public
    static
    void
    ShowSimpleDialog(
        string message,
        string applicationName
        )
    {
        // Shows an OK-only box; the result is not read.
        MessageBox.Show(
            message,
            applicationName
            );
    }

//--------------------------------------------------------------------------ShowDialogWithYesNoCancelButtons
    public
    static
    void
    ShowDialogWithYesNoCancelButtons(
        string messageText,
        string applicationName,
        string doNotShowAgainText,
        out bool wasCanceled,
        out bool answerWasYes,
        out bool doNotShowAgain
        )
    {
        MessageBoxWithCheckBoxYesNoCancel dialog =
            new MessageBoxWithCheckBoxYesNoCancel(applicationName, messageText, doNotShowAgainText);
        DialogResult res = dialog.ShowDialog();
        // The checkbox must be read before Dispose, while the dialog object is still usable.
        bool showAgain = dialog.IsShowAgainBoxChecked();
        dialog.Dispose();
        wasCanceled    = false;
        // For Yes or No, doNotShowAgain is the inverse of the checkbox state; a Cancel result
        // makes the other two outputs meaningless.
        if(DialogResult.Cancel != res)
        {
            if(showAgain == false)
            {
                doNotShowAgain = true;
            }
            else
            {
                doNotShowAgain = false;
            }
            if(res == DialogResult.Yes)
            {
                answerWasYes = true;
            }
            else if(res == DialogResult.No)
            {
                answerWasYes = false;
            }
            else
            {
                // A result other than Yes, No or Cancel is reported and then treated like a
                // cancel.
                CONTRACTS.Fail("unexpected answer");
                wasCanceled  = true;                
                answerWasYes = false;
            }
        }
        else
        {
            wasCanceled    = true;
            doNotShowAgain = false; //do not care since was canceled
            answerWasYes   = true; // do not care since was canceled
        }
    }

//--------------------------------------------------------------------------ShowSimpleDialogWithContactButton
    public
    static
    void
    ShowSimpleDialogWithContactButton(
        MessageLocalized.I message,
        string applicationName,
        Action iAction,
        string iContactButtonText
        )
    {
        // The dialog runs the given action for its contact button; the dialog result is ignored
        // and the dialog is disposed once it closes.
        MessageBoxWithContactButton dialog =
            MessageBoxWithContactButton.Create(message, applicationName, iAction, iContactButtonText);        
        dialog.ShowDialog();
        dialog.Dispose();
    }

//-----------------------------------------------------------------ShowOkCancelDialog
    public
    static
    void
    ShowOkCancelDialog(
        string message, 
        string applicationName,
        out bool answerWasYes
        )
    {
        // Only OK gives true; Cancel or any other result gives false.
        answerWasYes = ShowOkMessage(message, applicationName, MessageBoxButtons.OKCancel);
    }
        
//----------------------------------------------------------------------------------ShowOkMessage
    static
    bool
    ShowOkMessage(
        string message, 
        string applicationName,
        MessageBoxButtons button
        )
    {
        bool returnv = true;
        DialogResult res = MessageBox.Show(message, applicationName, button);
        if(DialogResult.OK == res)
        {
            returnv = true;
        }
        else
        {
            returnv = false;
        }
        return returnv;
    }


//-----------------------------------------------------------------ShowYesNoDialog
    public
    static
    void
    ShowYesNoDialog(
        string message, 
        string applicationName,
        out bool answerWasYes,
        out bool wasCanceled
        )
    {
        // wasCanceled can be true only when the box returns Cancel, which a Yes/No box has no
        // button for.
        answerWasYes = ShowYesMessage(message, applicationName, MessageBoxButtons.YesNo, out wasCanceled);
    }

//--------------------------------------------ShowDialogWithYesNoCancel
    public
    static
    void
    ShowDialogWithYesNoCancel(
        string message, 
        string applicationName,
        out bool answerWasYes,
        out bool wasCanceled
        )
    {
        answerWasYes = ShowYesMessage(message, applicationName, MessageBoxButtons.YesNoCancel, out wasCanceled);
    }
        
//----------------------------------------------------------------------------------ShowYesMessage
    static
    bool
    ShowYesMessage(
        string message, 
        string applicationName,
        MessageBoxButtons button,
        out bool wasCanceled
        )
    {
        bool returnv = true;
        DialogResult res = MessageBox.Show(message, applicationName, button);
        // Yes gives true; No gives false with wasCanceled false; Cancel gives false with
        // wasCanceled true.
        wasCanceled = false;
        if(DialogResult.Yes == res)
        {
            returnv = true;
        }
        else
        {
            if(res == DialogResult.Cancel)
            {
                wasCanceled =  true;
            }
            returnv = false;
        }
        return returnv;
    }

        
//--------------------------------------------ShowDialogWithYesCancelButtonsWithCheckbox
    public
    static
    void
    ShowDialogWithYesCancelButtonsWithCheckbox(
        string messageText, 
        string applicationName,
        string checkBoxText,
        out bool answerWasYes,
        out bool showMessageAgain
        )
    {
        MessageBoxWithCheckBoxTwoButton dialog = 
            MessageBoxWithCheckBoxTwoButton.Create(applicationName, messageText, checkBoxText);
        DialogResult res = dialog.ShowDialog();    
        answerWasYes = false;
        // Every result other than Yes counts as no.
        if(res == DialogResult.Yes)
        {
            answerWasYes = true;
        }
        else
        {
            answerWasYes = false;
        }
        bool dontShowMessageAgain = dialog.IsDoNotShowMessageAgainCheckboxChecked();
        dialog.Dispose();
        // The checkbox means "do not show again", so its checked state is inverted into
        // showMessageAgain.
        showMessageAgain = !dontShowMessageAgain;
    }

    }//-----------------end of class PopupMessenger
}
