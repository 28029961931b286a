using System.Windows;
using Utilities;
using System.Net.Http;
using static Utilities.Registry;
using System.Windows.Threading;
using Microsoft.Win32;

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
