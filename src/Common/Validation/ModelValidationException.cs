/*
 * Carries a field name together with a message, so a catch block can file the error under that
 * field.
 */
namespace Talrenia.Common.Validation;

public class ModelValidationException : Exception
{
   public ModelValidationException(string fieldName, string message)
      : base(message)
   {
      FieldName = fieldName;
   }

   public string FieldName { get; }
}
