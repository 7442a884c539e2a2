// Stand-in for AForge.Video.DirectShow's filter enumeration, no DirectShow: each folder in
// $STUB_DEVICES/capture/ is one video input device of the folder's name, its moniker the folder path.
using System;
using System.Collections;
using System.IO;
using System.Linq;

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public FilterInfo(string name, string monikerString)
        {
            Name = name;
            MonikerString = monikerString;
        }

        public string Name { get; }

        public string MonikerString { get; }
    }

    public class FilterInfoCollection : IEnumerable
    {
        readonly FilterInfo[] _filters = new FilterInfo[0];

        public FilterInfoCollection(Guid category)
        {
            var root = Path.Combine(Environment.GetEnvironmentVariable("STUB_DEVICES") ?? "", "capture");
            if (category == FilterCategory.VideoInputDevice && Directory.Exists(root))
                _filters = Directory.GetDirectories(root).OrderBy(d => d).Select(d => new FilterInfo(Path.GetFileName(d), d)).ToArray();
        }

        public IEnumerator GetEnumerator() => _filters.GetEnumerator();
    }
}
