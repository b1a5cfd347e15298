/*
 * Fits Label font sizes to the space the labels have. AcomodarTamanoFuente measures the label's
 * first line with FormattedText and steps the size in half points until the text fits the padded
 * width and height, then writes the result to FontSize. AcomodarTamanoFuenteDeEtiquetas walks a
 * content tree through user controls, panels, borders and the item containers of headered items
 * controls, and applies the fitting to each Label it reaches; other elements are left unchanged.
 * Any exception during fitting is swallowed and leaves the label as it was.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Media.Animation;

namespace vFrmFact.Infrastructure
{
    public static class ControlHelper
    {
        public static void AcomodarTamanoFuente(Label control)
        {
            try
            {
                int CantidadCaracteresPromedio = 0;
                // A label that has not been laid out yet has zero width, so there is nothing to
                // fit it to.
                if (control.ActualWidth == 0)
                {
                    return;
                }

                string Texto = "";
                if (control.HasContent)
                {
                    Texto = control.Content.ToString();
                }

                //Buscamos si hay caracteres de fin de linea
                int index = Texto.IndexOf('\n');
                int index2 = 0;
                // When a carriage return comes before the first line feed, the cut is made at the
                // carriage return, so only the first line is fitted; a break at position 0 leaves
                // the text whole.
                if ((index2 = Texto.IndexOf('\r')) >= 0 && index2 < index)
                {
                    index = index2;
                }
                if (index > 0)
                {
                    Texto = Texto.Substring(0, index);
                }

                if (Texto.Length == 0)
                {
                    return;
                }

                //Empezamos por obtener una cantidad de caracteres promedio que se verán
                //en la misma distancia que el espacio disponible.
                if (control.Tag is string)
                {
                    // A numeric string in Tag sets how many characters to size for; a missing,
                    // zero or unparsable Tag falls back to the text length.
                    int.TryParse((string)control.Tag, out CantidadCaracteresPromedio);
                }
                if (CantidadCaracteresPromedio == 0)
                {
                    CantidadCaracteresPromedio = Texto.Length;
                }

                double Width = control.ActualWidth - control.Padding.Left - control.Padding.Right;
                double Height = control.ActualHeight - control.Padding.Top - control.Padding.Bottom;
                // First estimate: usable width divided by the character count, times 1.6. For
                // example, 200 units over 10 characters gives 32, which is then capped at the
                // usable height.
                double sizeFuente = Width / CantidadCaracteresPromedio * 1.6;

                if (sizeFuente > Height)
                {
                    sizeFuente = Height;
                }

                if (Texto.Length > 0 && Texto[Texto.Length - 1] == ' ')
                {
                    // FormattedText.Width leaves out trailing whitespace, so trailing spaces
                    // become 'R' and are measured like letters.
                    ReemplazarEspaciosPorLetra(ref Texto);
                }
                if (Texto.Length < CantidadCaracteresPromedio)
                {
                    // Shorter text is padded with 'R' up to the Tag count, so it gets the size
                    // that many characters would need: "12" with Tag "6" is measured as "12RRRR".
                    Texto = Texto.PadRight(CantidadCaracteresPromedio, 'R');
                }

                FormattedText ft = new FormattedText(
                    Texto,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch),
                    sizeFuente,
                    null);
                double TextWidth = ft.Width;
                double TextHeight = ft.Height;

                // The larger of the current and estimated sizes divided by the smaller, less one,
                // is the relative change. Below 0.07 the label keeps its font: a current 30
                // against an estimate of 32 gives about 0.067.
                float DiferenciaFuenteActual =
                    (float)(control.FontSize > sizeFuente ? control.FontSize / sizeFuente : sizeFuente / control.FontSize);
                //float a veces me da una diferencia minima aun habiendo hecho el cambio de tamaño
                if (DiferenciaFuenteActual > 1f)
                {
                    DiferenciaFuenteActual--;
                }

                if (DiferenciaFuenteActual < 0.07)
                {
                    return;
                }

                //Primero nos fijamos si se puede agrandar la fuente
                //manteniendo el texto en el alto (no el ancho) disponible.
                while (TextWidth < Width)
                {
                    sizeFuente += 0.5;
                    // Growth stops once the size reaches the usable height, even if the width
                    // would still allow more.
                    if (sizeFuente >= Height)
                    {
                        break;
                    }
                    ft = new FormattedText(
                        Texto,
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch),
                        sizeFuente,
                        null);
                    TextWidth = ft.Width;
                    TextHeight = ft.Height;
                }

                // Then shrinks in half points until the width fits; reaching 1 or less abandons
                // the change and keeps the old size.
                while (TextWidth > Width)
                {
                    sizeFuente -= 0.5;
                    if (sizeFuente <= 1)
                    {
                        return;
                    }
                    ft = new FormattedText(
                        Texto,
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch),
                        sizeFuente,
                        null);
                    TextWidth = ft.Width;
                    TextHeight = ft.Height;
                }

                //Si el texto es muy alto en la letra actual, lo achicamos con refinamiento de
                //media letra. Como el ancho está bien antes de entrar, no hay que hacer
                //retoques en el o va a quedar muy grande
                while (TextHeight > Height)
                {
                    sizeFuente -= 0.5;
                    if (sizeFuente <= 1)
                    {
                        return;
                    }
                    ft = new FormattedText(
                        Texto,
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch),
                        sizeFuente,
                        null);
                    TextWidth = ft.Width;
                    TextHeight = ft.Height;
                }

                //Para precaución, si no tenemos un número mayor a cero o mayor que 200, ignoramos
                if (sizeFuente > 0 && sizeFuente < 200)
                {
                    control.FontSize = sizeFuente;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Replaces only the trailing run of spaces with 'R', scanning from the end, and inner
        /// spaces stay: "a b  " becomes "a bRR".
        /// </summary>
        private static void ReemplazarEspaciosPorLetra(ref string Texto)
        {
            char[] linea = new char[Texto.Length];
            bool BuscarEspacios = false;

            for (int index = Texto.Length - 1; index >= 0; index--)
            {
                if (!BuscarEspacios && Texto[index] == ' ')
                {
                    linea[index] = 'R';
                }
                else
                {
                    if (!BuscarEspacios)
                    {
                        BuscarEspacios = true;
                    }
                    linea[index] = Texto[index];
                }
            }

            Texto = new string(linea);
        }
        /// <summary>
        /// Walks the content tree and refits every Label found.
        /// </summary>
        public static void AcomodarTamanoFuenteDeEtiquetas(object Control)
        {
            // The Content of a UserControl and the Child of a Border go through this same overload
            // again; a bare FrameworkElement counts only if it is a Label.
            if (Control is UserControl)
            {
                AcomodarTamanoFuenteDeEtiquetas(((UserControl)Control).Content);
            }
            else if (Control is Panel)
            {
                AcomodarTamanoFuenteDeEtiquetas((Panel)Control);
            }
            else if (Control is Border)
            {
                AcomodarTamanoFuenteDeEtiquetas(((Border)Control).Child);
            }
            else if (Control is FrameworkElement)
            {
                AcomodarTamanoFuenteDeEtiquetas((FrameworkElement)Control);
            }
        }
        /// <summary>
        /// Unlike the object overload, this one also reaches HeaderedItemsControl children, whose
        /// item containers hold their visuals.
        /// </summary>
        private static void AcomodarTamanoFuenteDeEtiquetas(Panel Control)
        {
            foreach (var framework in Control.Children)
            {
                if (framework is UserControl)
                {
                    AcomodarTamanoFuenteDeEtiquetas(((UserControl)framework).Content);
                }
                else if (framework is Panel)
                {
                    AcomodarTamanoFuenteDeEtiquetas((Panel)framework);
                }
                else if (framework is HeaderedItemsControl)
                {
                    AcomodarTamanoFuenteDeEtiquetas((HeaderedItemsControl)framework);
                }
                else if (framework is Border)
                {
                    AcomodarTamanoFuenteDeEtiquetas(((Border)framework).Child);
                }
                else if (framework is FrameworkElement)
                {
                    AcomodarTamanoFuenteDeEtiquetas((FrameworkElement)framework);
                }
            }
        }
        private static void AcomodarTamanoFuenteDeEtiquetas(HeaderedItemsControl Control)
        {
            Control.ApplyTemplate();
            foreach (var item in Control.Items)
            {
                DependencyObject Objeto = Control.ItemContainerGenerator.ContainerFromItem(item);
                // An item whose container is not generated yet (a collapsed node) has nothing to walk.
                if (Objeto == null)
                    continue;
                // Only the container's first visual child is walked, and it goes through the
                // object overload.
                var cntPrst = VisualTreeHelper.GetChild(Objeto, 0);
                AcomodarTamanoFuenteDeEtiquetas(cntPrst);
            }
        }
        private static void AcomodarTamanoFuenteDeEtiquetas(FrameworkElement Control)
        {
            if (Control is Label)
            {
                AcomodarTamanoFuente(Control as Label);
            }
        }
    }
}
