using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using BRARERIX.Helper;

namespace BRARERIX.Image
{
    /// <summary>
    /// Marks a static method (dest, src) as a conversion between two image types at one
    /// optimization level.
    /// </summary>
    public class ColorConvertFunctionAttribute : Attribute
    {
        public ColorConvertFunctionAttribute(ImageType srcType, ImageType destType, Algorithm.OptimizationLevel optLevel)
        {
            SrcType = srcType;
            DestType = destType;
            OptLevel = optLevel;
        }

        public ImageType SrcType { get; private set; }
        public ImageType DestType { get; private set; }
        public Algorithm.OptimizationLevel OptLevel { get; private set; }
    }

    public static class ColorConversion
    {
        // The mapping of source image type to destination image type to ConvertFuncInfo entries
        private static Dictionary<ImageType, Dictionary<ImageType, SortedSet<ConvertFuncInfo>>> _ConversionFuncMap;

        // Add a conversion function manually
        public static void AddFunction(MethodInfo method, ColorConvertFunctionAttribute methodAttributes)
        {
            if (!_ConversionFuncMap.ContainsKey(methodAttributes.SrcType))
            {
                _ConversionFuncMap.Add(methodAttributes.SrcType, new Dictionary<ImageType, SortedSet<ConvertFuncInfo>>());
            }

            var dictby_src = _ConversionFuncMap[methodAttributes.SrcType];

            if (!dictby_src.ContainsKey(methodAttributes.DestType))
            {
                dictby_src.Add(methodAttributes.DestType, new SortedSet<ConvertFuncInfo>());
            }

            // The SortedSet orders entries by OptLevel only, so a second function with the same
            // source, destination and level is treated as a duplicate and dropped.
            dictby_src[methodAttributes.DestType].Add(new ConvertFuncInfo(method, methodAttributes));
        }

        // Add all methods in a type that have the ColorConvertFunctionAttribute on them to the set of available conversion operators
        public static void AddFunctionsFromType(Type type)
        {
            var flags = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

            // Private static methods are included, which is how the private methods in
            // ColorConvertImpl get registered.
            foreach (var method in type.GetMethods(flags))
            {
                foreach (var attr in method.GetCustomAttributes(typeof(ColorConvertFunctionAttribute), false))
                {
                    AddFunction(method, attr as ColorConvertFunctionAttribute);
                }
            }
        }

        /// <summary>
        /// The map is filled only here, so it is read only afterwards. A later call to AddFunction
        /// would break that.
        /// </summary>
        static ColorConversion()
        {
            _ConversionFuncMap = new Dictionary<ImageType, Dictionary<ImageType, SortedSet<ConvertFuncInfo>>>();

            AddFunctionsFromType(typeof(ColorConversion));

            AddFunctionsFromType(typeof(ColorConvertImpl));
        }

        /// <summary>
        /// Transform one image format to another
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="src"></param>
        public static void Transform(ImageData dest, ImageData src)
        {
            // Same-type requests skip the table and do a row copy.
            if(dest.Type == src.Type)
            {
                // Simple copy if conversion between the same type
                Copy(dest, src, src.Type);
                return;
            }

            ConvertFuncInfo cand;

            // Do not synchronize access to _ConversionFuncMap. It IS read only at this point.
            {
                if (!_ConversionFuncMap.ContainsKey(src.Type))
                {
                    throw new NotImplementedException(string.Format("No implementation available to convert from {0} to {1}. Source type missing in table.", src.Type, dest.Type));
                }

                var dictby_src = _ConversionFuncMap[src.Type];

                if (!dictby_src.ContainsKey(dest.Type))
                {
                    throw new NotImplementedException(string.Format("No implementation available to convert from {0} to {1}. Dest type missing in table", src.Type, dest.Type));
                }

                var list_of_methods_sorted_by_opt_level = dictby_src[dest.Type];

                var optLevel = Algorithm.OptimizationSetting;

                // Take methods while their opt levels are lower or equal to the current opt level setting.
                // Take their maximum: i.e, the one with the highest suitable opt level
                cand = list_of_methods_sorted_by_opt_level.TakeWhile(x => x.CompareTo(optLevel) <= 0).Max();
            }

            if (cand == null)
            {
                throw new NotImplementedException(string.Format("No implementation available to convert from {0} to {1}. No accessible opt level.", src.Type, dest.Type));
            }

            // Invoked through reflection, so an exception from the method comes back wrapped in
            // TargetInvocationException.
            cand.Method.Invoke(null,new object[] {dest, src} );
        }

        private class ConvertFuncInfo : IComparable
        {
            private ColorConvertFunctionAttribute _Attributes;

            public ConvertFuncInfo(MethodInfo method, ColorConvertFunctionAttribute attrib)
            {
                Method = method;
                _Attributes = attrib;
            }

            public MethodInfo Method { get; private set; }

            public Algorithm.OptimizationLevel OptLevel { get { return _Attributes.OptLevel; } }

            public int CompareTo(object obj)
            {
                // Allows comparing against a bare OptimizationLevel as well as against another
                // entry, which the TakeWhile above relies on.
                var lvlcmp = obj as Algorithm.OptimizationLevel?;
                if (lvlcmp != null)
                {
                    return _Attributes.OptLevel.CompareTo(lvlcmp);
                }

                var otherConvFuncInfo = obj as ConvertFuncInfo;
                if (otherConvFuncInfo != null)
                {
                    return _Attributes.OptLevel.CompareTo(otherConvFuncInfo._Attributes.OptLevel);
                }

                // Any other type of object cannot be compared and throws.
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Find a matching image type
        /// </summary>
        /// <param name="srcType">source type of the image</param>
        /// <param name="dstTypes">list of acceptable destination types</param>
        /// <returns>ImageType.Undefined when no matching conversion is found or the first entry in "dstTypes" for which a conversion is possible</returns>
        public static ImageType FindTransform(ImageType srcType, List<ImageType> dstTypes)
        {
            // If they're equal, no conversion is necessary.
            if(dstTypes.Contains(srcType))
            {
                return srcType;
            }

            // Source format must be supported
            if(!_ConversionFuncMap.ContainsKey(srcType))
            {
                return ImageType.Undefined;
            }

            var dictby_src = _ConversionFuncMap[srcType];
            foreach(var dst in dstTypes)
            {
                // Use conversion function if found
                if(dictby_src.ContainsKey(dst))
                {
                    return dst;
                }
            }

            return ImageType.Undefined;
        }

        /// <summary>
        /// Copy function used when source and destination have the same type
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="src"></param>
        public static unsafe void Copy(ImageData dest, ImageData src, ImageType type)
        {
            // Every type keeps its row order. The destination's width and height set how much is
            // copied; the bytes per row come from the width, for example 640 pixels * 32 / 8 =
            // 2560, which is less than or equal to the stride.
            CopyByLines(dest.Ptr, dest.Stride, src.Ptr, src.Stride, dest.Height, (dest.Width * ColorInfo.GetBitsPerPixel(type)/8));
        }

        /// <summary>
        /// Copies only bytes_per_line from each row, so padding in either buffer is left unchanged.
        /// The strides can differ.
        /// </summary>
        public static unsafe void CopyByLines( void *dest_ptr, int dest_stride, void *src_ptr, int src_stride, int lines, int bytes_per_line )
        {
            for (int y = 0; y < lines; ++y)
            {
                var cur_dest_ptr = ((byte*)dest_ptr) + dest_stride * y;
                var cur_src_ptr = ((byte*)src_ptr) + src_stride * y;

                Native.Copy(cur_dest_ptr, cur_src_ptr, bytes_per_line);
            }
        }

        public static unsafe void CopyByLinesFlipped(void* dest_ptr, int dest_stride, void* src_ptr, int src_stride, int lines, int bytes_per_line)
        {
            // Starts at the last source row and writes the first destination row, so the image
            // ends up upside down.
            var cur_src_ptr = ((byte*)src_ptr) + (lines - 1) * src_stride;
            var cur_dest_ptr = ((byte*)dest_ptr);

            for (int y = 0; y < lines; ++y)
            {
                // Current src is [lines - y - 1]
                Native.Copy(cur_dest_ptr, cur_src_ptr, bytes_per_line);

                cur_dest_ptr += dest_stride;

                cur_src_ptr -= src_stride;
            }
        }
    }
}
