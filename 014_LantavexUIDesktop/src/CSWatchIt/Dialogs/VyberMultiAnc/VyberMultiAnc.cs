/*
 * Shows a modal multi-select list. Execute wraps every candidate with a checked flag, preset for
 * items that the preselected set contains by Equals, then sets the title and item template. Only
 * after that does it load the XAML, so its bindings find Vyber and ItemTemplate already filled.
 * When OK is pressed, the checked wrappers are unwrapped back to T in list order; any other close
 * yields false and a null array.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System;
using Lantavex.Base;

namespace CSWatchIt.Dialogs.VyberMultiAnc
{
    public partial class VyberMultiAnc: Window
    {
        public VyberMultiAnc()
        {
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog in Execute return true.
            DialogResult = true;
        }

        public List<objektavyber> Vyber { get; private set; }

        public class objektavyber
        {
            public objektavyber(object aobjekt, bool avybrany)
            {
                objekt = aobjekt;
                vybrany = avybrany;
            }

            public object objekt { get; }
            public bool vybrany { get; set; }
        }

        public DataTemplate ItemTemplate { get; private set; }

        public object Vybrany { get; set; }

        public bool Execute<T>(string title, IEnumerable<T> vyber, DataTemplate aItemTemplate, IEnumerable<T> predvybrane, out T[] vybrane) where T : class
        {   //prevod
            Vyber = vyber.Select(o => new objektavyber(o, predvybrane.Contains(o))).ToList();

            //dialog
            Title = title;
            ItemTemplate = aItemTemplate;

            InitializeComponent();
            if (ShowDialog().GetValueOrDefault())
            {   //prevod
                vybrane = Vyber.Where(v => v.vybrany).Select(v => v.objekt).Cast<T>().ToArray();
                return true;
            }
            else
            {
                vybrane = null;
                return false;
            }
        }
    }
}
