/*
 * Shared text sizes and the interface font family, which loads an embedded Manrope font from the
 * Dralavex assembly.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
namespace SyvaVel {
  static class TypeScale {
    internal const double Page = 28, Section = 18, Body = 15, Hint = 13;
    internal static readonly Uri FontUri = new Uri("pack://application:,,,/Dralavex;component/fonts/manrope-variable.ttf");
    /// <summary>
    /// Manrope from the fonts folder is tried first, then Segoe UI Variable, then Segoe UI.
    /// </summary>
    internal static readonly FontFamily Face = new FontFamily(new Uri("pack://application:,,,/Dralavex;component/"),
      "./fonts/#Manrope, Segoe UI Variable, Segoe UI");
  }
}
