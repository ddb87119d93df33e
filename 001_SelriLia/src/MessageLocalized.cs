/*
 * Builds a display message as an ordered list of components whose texts are joined on request.
 * MessageLocalized.Create returns a Concrete that holds that list. Callers append components with
 * Add, or raw strings with AddUnLocalizable, then read the text with GetDisplayMessage or test it
 * with IsEmpty. Each component kind derives from Base, whose public methods forward to two
 * abstract v-methods, so a new kind only overrides those. The message interface extends
 * Component.I, so a whole message can itself be added to another message.
 */
using System.Collections;
using System.Collections.Generic;

namespace SelriLia {
  public static partial class MessageLocalized {
    #region Externally facing methods

    public static MessageLocalized.I Create() {
      return new MessageLocalized.Concrete();
    }

    /// <summary>
    /// Same as Create() followed by Add(firstEntry).
    /// </summary>
    public static MessageLocalized.I Create(MessageLocalized.Component.I firstEntry) {
      MessageLocalized.I message = new MessageLocalized.Concrete();
      message.Add(firstEntry);

      return message;
    }

    #endregion

    private class Concrete : MessageLocalized.I {
      #region Public Methods

      public Concrete() {
      }

      public void Add(Component.I item) {
        // A message is itself a Component.I, so it could be put in its own list, and
        // GetDisplayMessage and IsEmpty would then recurse without end; only this direct case is
        // checked.
        CONTRACTS.Assert(item != this, "must not be itself");

        this.mInternalListOfComponents.Add(item);
      }

      /// <summary>
      /// Wraps the text in a StringVerbatim component, which displays it exactly as given.
      /// </summary>
      public void AddUnLocalizable(string message) {
        MessageLocalized.Component.I unLocalizeableComponent =
            MessageLocalized.Component.StringVerbatim.Create(message);

        this.mInternalListOfComponents.Add(unLocalizeableComponent);
      }

      /// <summary>
      /// Joins the components in insertion order with no separators. For example, a verbatim
      /// "Count: " followed by an IntegerComponent of 5 gives "Count: 5". An empty list gives the
      /// empty string.
      /// </summary>
      public string GetDisplayMessage() {
        string composedMessage = string.Empty;

        foreach (MessageLocalized.Component.I component in this.mInternalListOfComponents) {
          composedMessage += component.GetDisplayMessage();
        }

        return composedMessage;
      }

      /// <summary>
      /// A message counts as empty when it has no components or when every component reports empty.
      /// The loop stops at the first component that is not empty.
      /// </summary>
      public bool IsEmpty() {
        if (this.mInternalListOfComponents.Count == 0) {
          return true;
        } else {
          bool allAreEmpty = true;

          foreach (MessageLocalized.Component.I component in this.mInternalListOfComponents) {
            if (!component.IsEmpty()) {
              allAreEmpty = false;
              break;
            }
          }

          return allAreEmpty;
        }
      }
      #endregion

      #region Private Members

      /// <summary>
      /// Insertion order is display order; duplicates are allowed and are shown once for each time
      /// they were added.
      /// </summary>
      private IList<MessageLocalized.Component.I> mInternalListOfComponents =
          new List<Component.I>();
      #endregion
    }

    public static partial class Component {
      #region Internal classes
      /// <summary>
      /// Template base: the public interface methods forward to the abstract v-methods that each
      /// component kind overrides.
      /// </summary>
      private abstract class Base : Component.I {
        #region Internal methods

        internal abstract string vGetDisplayMessage();

        internal abstract bool vIsEmpty();
        #endregion

        #region Public Methods

        public Base() {
        }

        public string GetDisplayMessage() {
          return this.vGetDisplayMessage();
        }

        public bool IsEmpty() {
          return this.vIsEmpty();
        }
        #endregion
      }

      public static partial class IntegerComponent {
        public static I Create(int currentValue, int typicalValue) {
          return new Concrete(currentValue, typicalValue);
        }

        private class Concrete : Base, I {
          private int mCurrentValue;

          private int mTypicalValue;

          public Concrete(int currentValue, int typicalValue) {
            this.mCurrentValue = currentValue;
            this.mTypicalValue = typicalValue;
          }

          public int CurrentValue {
            get {
              return this.mCurrentValue;
            }
          }

          /// <summary>
          /// Formatted by int.ToString(), which uses the current culture.
          /// </summary>
          internal override string vGetDisplayMessage() {
            return mCurrentValue.ToString();
          }

          /// <summary>
          /// An integer always produces text, even 0, so it never counts as empty.
          /// </summary>
          internal override bool vIsEmpty() {
            return false;
          }
        }

        public interface I : Component.IntegerComponent.IRO, Component.I {
          int CurrentValue {
            get;
          }
        }
      }

      public static partial class StringVerbatim {
        public static I Create(string value) {
          return new Concrete(value);
        }

        private class Concrete : Base, I {
          private string mValue;

          public Concrete(string value) {
            this.mValue = value;
          }

          internal override string vGetDisplayMessage() {
            return this.mValue;
          }

          /// <summary>
          /// Both null and "" count as empty; whitespace does not.
          /// </summary>
          internal override bool vIsEmpty() {
            return string.IsNullOrEmpty(this.mValue);
          }
        }
      }

      public static partial class LocalizableString {
        public static Component.LocalizableString.I Create(string unlocalizedString) {
          return new Concrete(unlocalizedString);
        }

        private class Concrete : Base, I {
          private string mUnlocalizedString = null;

          public Concrete(string unlocalizedString) {
            this.mUnlocalizedString = unlocalizedString;
          }

          /// <summary>
          /// No lookup is done; the text is returned as given, so it displays the same as a
          /// verbatim string.
          /// </summary>
          internal override string vGetDisplayMessage() {
            return mUnlocalizedString;
          }

          internal override bool vIsEmpty() {
            return string.IsNullOrEmpty(mUnlocalizedString);
          }
        }
      }
      #endregion

      public interface I : Component.IRO {
        bool IsEmpty();

        string GetDisplayMessage();
      }
    }

    public interface I : MessageLocalized.IRO, Component.I {
      #region Interfaces

      void Add(Component.I item);

      void AddUnLocalizable(string message);
      #endregion
    }

  }
}
