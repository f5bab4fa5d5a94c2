/*
 * Picks the code-generation backend for a request. The backends are copied once in the given
 * order, and the first whose IsSupported accepts the request wins. If none does, an
 * InvalidOperationException naming the template is thrown.
 */
using PrivoTro.Models;

namespace Configuration
{
    internal sealed class TemplateResolver
    {
        private readonly IReadOnlyList<ICodeGenerator> backends;

        public TemplateResolver(IEnumerable<ICodeGenerator> backends)
        {
            this.backends = backends.ToList();
        }

        public ICodeGenerator Resolve(GenerationRequest template)
        {
            ICodeGenerator? backend = this.backends.FirstOrDefault(item => item.IsSupported(template));
            if (backend is null)
            {
                throw new InvalidOperationException($"No code-generation backend is registered for template '{template.TemplateId}'.");
            }

            return backend;
        }
    }
}
