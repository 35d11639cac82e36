/*
 * Describes one validation failure as a source, a text, an optional property name and a number,
 * and formats it as a single invariant-culture line. Every constructor chains down to the
 * four-argument one; the shorter forms supply an empty property name and error number 0.
 */
namespace Microsoft.LiveFX.ResourceModel.Scripting.Runtime
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Represents a validation error encountered by the validation module.
    /// </summary>
    internal sealed class ValidationError
    {
        private int errorNumber;
        
        #region Constructors
        /// <summary>
        /// Uses the runtime type name of source, so passing null throws NullReferenceException
        /// before any constructor body runs.
        /// </summary>
        internal ValidationError(object source, string errorText)
            : this(source.GetType().Name, errorText)
        { 
        }

        internal ValidationError(string errorSource, string errorText)
            : this(errorSource, errorText, string.Empty, 0)
        {
        }

        internal ValidationError(string errorSource, string errorText, int errorNumber)
            : this(errorSource, errorText, string.Empty, errorNumber)
        { 
        }

        /// <summary>
        /// These empty-string initializers are always overwritten by the four-argument constructor,
        /// so a null argument ends up stored as null.
        /// </summary>
        private string errorText = string.Empty;
        private string propertyName = string.Empty;
        private string errorSource = string.Empty;

        internal ValidationError(string errorSource, string errorText, string propertyName, int errorNumber)
        {
            this.errorSource = errorSource;
            this.errorText = errorText;
            this.propertyName = propertyName;
            this.errorNumber = errorNumber;
        }
        #endregion Constructors

        #region Presentation

        /// <summary>
        /// Example: source "Foo", text "bad", property "Bar" and number 3 give "error 3: Foo.Bar --
        /// bad"; with no property name the dot remains, as in "error 0: Foo. -- bad".
        /// </summary>
        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture,
                "{0} {1}: {2}.{3} -- {4}",
                "error", ErrorNumber, ErrorSource, PropertyName, ErrorText);
        }

        /// <summary>
        /// Gets where the error was generated. This is either in the form of 'ClassName' or 'ClassName.FunctionName".
        /// Class name resolves to the string value returned by 'Type.Name'
        /// FunctionName resolves to the static function callname in a reflection friendly manner, e,g,. &quot;Int32.Parse&quot;, for System.Int32::Parse.
        /// </summary>
        internal string ErrorSource
        {
            get
            {
                return this.errorSource;
            }
        }

        /// <summary>
        /// Gets the text associated with why the error was generated.
        /// </summary>
        internal string ErrorText
        {
            get
            {
                return this.errorText;
            }
        }

        /// <summary>
        /// Gets the error number.
        /// </summary>
        internal int ErrorNumber
        {
            get
            {
                return this.errorNumber;
            }
        }

        /// <summary>
        /// Gets or sets the name of the property that has been validated, if available.
        /// </summary>
        internal string PropertyName
        {
            get{ return this.propertyName;}
            // The only mutable member, so a property name can be attached after construction.
            set{propertyName = value;}
        }
        #endregion Presentation
    }
}
