/*
 * Collects validation messages per field, one set for each field, so a repeated message is kept
 * only once. Errors builds a new dictionary on each read, but the sets inside it are the tracker's
 * own sets and are not copies.
 */
namespace Talrenia.Common.Validation;

public class ModelStateTracker
{
   private readonly Dictionary<string, HashSet<string>> _errors = new();

   public IReadOnlyDictionary<string, IReadOnlySet<string>> Errors
      => _errors.ToDictionary(e => e.Key, e => (IReadOnlySet<string>)e.Value);

   public void AddErrors(IReadOnlyDictionary<string, string[]> errors)
   {
      foreach (var error in errors)
      {
         foreach (var message in error.Value)
         {
            // The lookup sits inside the message loop, so a field with an empty message array gets
            // no entry at all.
            if (!_errors.TryGetValue(error.Key, out var messages))
            {
               _errors[error.Key] = messages = new HashSet<string>();
            }
            messages.Add(message);
         }
      }
   }
}
