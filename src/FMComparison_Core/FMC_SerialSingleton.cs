using System;

namespace FMComparison_Core
{
    /// <summary>
    /// A singleton class that persists our "Serial Number" in between uses
    /// </summary>
    public sealed class FMC_SerialSingleton
    {
        // Singleton objc: https://csharpindepth.com/articles/singleton
        private static readonly Lazy<FMC_SerialSingleton> lazy = new Lazy<FMC_SerialSingleton>(() => new FMC_SerialSingleton());
        /// <summary>
        /// The Lazy wrapper creates the one instance the first time it is needed, in a thread-safe
        /// way; Serial starts as an empty string.
        /// </summary>
        public static FMC_SerialSingleton Instance { get { return lazy.Value; } }

        public string Serial = "";
        
        private FMC_SerialSingleton() {}
    }
}
