/*
 * Element properties built from plain objects: a key wraps an Identifier and shows its name, and a
 * value wraps one object and hands it back through typed accessors. Value.CreateFrom stores the
 * given text itself as that object.
 */
using System;
using SelriLia;

namespace ValneZa
{
    /// <summary>Element properties: keys (identity and display name) and values.</summary>
    public static partial class Property
    {
        public static partial class Key
        {
            public interface I
            {
                string DisplayName { get; }

                Identifier Id { get; }
            }

            /// <summary>A key shown under its identifier's name.</summary>
            public static I Create(Identifier iId)
            {
                return new Concrete(iId);
            }

            private class Concrete : I
            {
                public Concrete(Identifier iId)
                {
                    Id = iId;
                }

                public string DisplayName
                {
                    // The display name is read from the identifier on each call, not copied when
                    // the key is created.
                    get { return Id.Name; }
                }

                public Identifier Id { get; }
            }
        }

        public static partial class Value
        {
            public interface IReadOnly
            {
                bool IsA<T>();

                Length? AsALength();

                Area? AsAnArea();

                double? AsADouble();

                int? AsAnInteger();

                bool? AsABoolean();

                Angle? AsAnAngle();
            }

            /// <summary>A value holding the text (an absent text gives an empty value).</summary>
            public static IReadOnly CreateFrom(string iText, Key.I iKey)
            {
                // The text is stored as it is, with no parsing, so IsA<string> is true for it and
                // every typed As... accessor gives null; a null text gives an empty ToString.
                return new Concrete(iText);
            }

            private class Concrete : IReadOnly
            {
                private readonly object mValue;

                public Concrete(object iValue)
                {
                    mValue = iValue;
                }

                public bool IsA<T>()
                {
                    // Matches by runtime type, and a null value is no T, so IsA gives false for
                    // every T.
                    return mValue is T;
                }

                public Length? AsALength()
                {
                    // Each As... accessor converts nothing: it yields the value only when the held
                    // object already is that boxed type, else null, so a boxed int 3 gives null
                    // from AsADouble.
                    return mValue as Length?;
                }

                public Area? AsAnArea()
                {
                    return mValue as Area?;
                }

                public double? AsADouble()
                {
                    return mValue as double?;
                }

                public int? AsAnInteger()
                {
                    return mValue as int?;
                }

                public bool? AsABoolean()
                {
                    return mValue as bool?;
                }

                public Angle? AsAnAngle()
                {
                    return mValue as Angle?;
                }

                public override string ToString()
                {
                    return mValue == null ? string.Empty : mValue.ToString();
                }
            }
        }
    }
}
