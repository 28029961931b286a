using System.Windows;
using Utilities;
using System.Net.Http;
using Utilities.Registry;
using System.Windows.Threading;
using Microsoft.Win32;
using Album;

namespace Core
{    
    public interface ICompletion
    {
        bool IsActive { get; }
	      IWorkUnit Work { get; }
        Page Page { get; }
        void Initialize(Configuration config);
    }
} // namespace Core
