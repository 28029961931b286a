/*
 * Contract for a step: active flag, work unit and page, initialized from configuration.
 */
using Utilities;

namespace Core
{    
    public interface ICompletion
    {
        bool IsActive { get; }
	      IWorkUnit Work { get; }
        AlbumPage Page { get; }
        void Initialize(Configuration config);
    }
} // namespace Core
