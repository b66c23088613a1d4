/*
 * Validates an options object. Validate returns nothing, so implementations report a failure by
 * throwing.
 */
namespace Aras.OAuth.Configuration.Options {
    interface IOptionsValidator<T> where T : class {
        void Validate(T options);
    }
}
