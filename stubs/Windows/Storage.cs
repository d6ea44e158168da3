// Stand-in for the Windows Runtime's Windows.Storage and Windows.Storage.Streams, with only what
// WinRtLibrary calls. The folders and files are this machine's; the asynchronous calls are tasks,
// so that they can be awaited, and fail as the real ones do for a folder or file that does not
// exist.
using System.IO;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    /// <summary>
    /// Empty in this stub, unlike the Windows Runtime interface, which has members for size,
    /// position, reading, writing, seeking and cloning.
    /// </summary>
    public interface IRandomAccessStream : System.IDisposable
    {
    }
}

namespace Windows.Storage
{
    public enum FileAccessMode
    {
        Read,
        ReadWrite
    }

    public enum CreationCollisionOption
    {
        /// <summary>
        /// Only ReplaceExisting exists here, with the value 1 it has in the Windows Runtime;
        /// GenerateUniqueName, FailIfExists and OpenIfExists are absent.
        /// </summary>
        ReplaceExisting = 1
    }

    public class StorageFolder
    {
        private readonly string path;

        private StorageFolder(string path)
        {
            this.path = path;
        }

        public static Task<StorageFolder> GetFolderFromPathAsync(string path)
        {
            return Task.Run(() =>
            {
                if (!Directory.Exists(path))
                    throw new FileNotFoundException("The system cannot find the file specified.", path);
                return new StorageFolder(path);
            });
        }

        public Task<StorageFile> GetFileAsync(string name)
        {
            return Task.Run(() =>
            {
                string file = Path.Combine(path, name);
                if (!File.Exists(file))
                    throw new FileNotFoundException("The system cannot find the file specified.", file);
                return new StorageFile(file);
            });
        }

        public Task<StorageFile> CreateFileAsync(string name, CreationCollisionOption options)
        {
            return Task.Run(() =>
            {
                string file = Path.Combine(path, name);
                File.Create(file).Dispose();
                return new StorageFile(file);
            });
        }
    }

    public class StorageFile
    {
        private readonly string path;

        internal StorageFile(string path)
        {
            this.path = path;
        }

        public Task<IRandomAccessStream> OpenAsync(FileAccessMode accessMode)
        {
            return Task.Run(() => (IRandomAccessStream)new FileRandomAccessStream(accessMode == FileAccessMode.Read
                ? new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)
                : new FileStream(path, FileMode.Open, FileAccess.ReadWrite)));
        }
    }

    public class FileRandomAccessStream : IRandomAccessStream
    {
        internal FileRandomAccessStream(Stream stream)
        {
            Stream = stream;
        }

        internal Stream Stream { get; }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }
}
