using System;

namespace Lib.WPF.HotKey
{
    /// <summary>
    /// 键值修饰符。
    /// </summary>
    [Flags]
    public enum KeyModifiers
    {
        /// <summary>
        /// 空。
        /// </summary>
        None,
             
        /// <summary>
        /// Alt 键。
        /// </summary>
        Alt = 1,
        
        /// <summary>
        /// Ctrl 键。
        /// </summary>
        Control = 2,
        
        /// <summary>
        /// Shift 键。
        /// </summary>
        Shift = 4,
        
        /// <summary>
        /// Windows 键。
        /// </summary>
        Windows = 8,
    }
}
