/*
 * Describes one command button for a view: a command, its label and image, an optional keyboard
 * shortcut with its display text, and visibility and feedback flags whose setters go through
 * SetProperty. The setter-only members Action, KeyGesture and Drawing turn their input into
 * Command, Key and Modifiers, and Image. SmallIcon is built on each read by a supplied factory,
 * and SmallIconChanged can be hooked to an event so bindings read it again.
 */
using Lantavex.Base;
using Lantavex.UI.Generic;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Lantavex.UI.Desktop;

public class ButtonData:VMBase
{
    public ICommand Command { get; set; }
    /// <summary>
    /// Wraps the delegate in a new RelayCommand and overwrites Command, so whichever of Action or
    /// Command is set last wins.
    /// </summary>
    public Action Action { set => Command=new RelayCommand(value); }
    public object CommandParameter { get; set; }
	public string Label { get; set; }
	public ImageSource Image { get; set; }
	
    Key bp;
    public Key Key
    {
        get { return bp; }
        [Obsolete("Use KeyGesture",false)]
        set { bp = value; }
    }

    ModifierKeys bq;
    public ModifierKeys Modifiers
    {
        get { return bq; }
        [Obsolete("Use KeyGesture", false)]
        set { bq = value; }
    }

    /// <summary>
    /// Write-only: copies the gesture's key and modifiers through the setters marked obsolete,
    /// which only produce a warning.
    /// </summary>
    public KeyGesture KeyGesture { set { Key = value.Key;Modifiers = value.Modifiers; } }

    bool _isVisible = true;
    public bool IsVisible
    {
        get
        {
            return _isVisible;
        }
        set
        {
            this.SetProperty(ref _isVisible, value);
        }
    }

    bool _hasFeedBack;
    public bool HasFeedBack
    {
        get
        {
            return _hasFeedBack;
        }
        set
        {
            this.SetProperty(ref _hasFeedBack, value);
        }
    }

    bool _startFeedBack;
    public bool FeedBack
    {
        get
        {
            return _startFeedBack;
        }
        set
        {
            this.SetProperty(ref _startFeedBack, value);
        }
    }

    public void StartFeedBack()
    {
        // Sets true and then false at once through SetProperty, so listeners see a brief true
        // pulse and the flag always ends false.
        FeedBack = true;
        FeedBack = false;
    }

    public Func<FrameworkElement> SmallIconGetter { private get; set; }

    public FrameworkElement SmallIcon => SmallIconGetter?.Invoke();

    public string DecoratedKeyBinding
    {
        get
        {
            // With no key there is no shortcut text; otherwise, for example, Key.P with Control is
            // formatted for the current UI culture.
            if (Key == Key.None)
                return null;
            return new KeyGesture(Key, Modifiers).GetDisplayStringForCulture(System.Globalization.CultureInfo.CurrentUICulture);
        }
    }

    public void SmallIconChanged(object sender, EventArgs e)
    {
        RaisePropertyChanged(nameof(SmallIcon));
    }

    public Drawing Drawing { set { Image = new DrawingImage(value); } }


}
