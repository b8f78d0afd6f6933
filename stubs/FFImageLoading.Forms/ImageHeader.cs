// Stand-in for Xamarin.FFImageLoading: reads an image's size from its PNG or JPEG header, where the real library decodes the whole image.
using System.IO;
using FFImageLoading.Work;

namespace FFImageLoading
{
    internal static class ImageHeader
    {
        // PNG: width and height follow the IHDR chunk type; JPEG: a start-of-frame segment holds height then width.
        public static ImageInformation ReadSize(Stream s)
        {
            var r = new BinaryReader(s);
            try
            {
                int first = r.ReadByte(), second = r.ReadByte();
                if (first == 0x89 && second == 'P')
                {
                    r.ReadBytes(14);
                    return Info(BigEndian(r, 4), BigEndian(r, 4));
                }
                if (first != 0xFF || second != 0xD8)
                    return null;
                while (true)
                {
                    if (r.ReadByte() != 0xFF)
                        return null;
                    int marker = r.ReadByte();
                    while (marker == 0xFF)
                        marker = r.ReadByte();
                    if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD9))
                        continue;
                    int length = BigEndian(r, 2);
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        r.ReadByte();
                        int height = BigEndian(r, 2);
                        return Info(BigEndian(r, 2), height);
                    }
                    r.ReadBytes(length - 2);
                }
            }
            catch (EndOfStreamException)
            {
                return null;
            }
        }

        static int BigEndian(BinaryReader r, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
                value = (value << 8) | r.ReadByte();
            return value;
        }

        static ImageInformation Info(int width, int height) =>
            width > 0 && height > 0 ? new ImageInformation { CurrentWidth = width, CurrentHeight = height } : null;
    }
}
