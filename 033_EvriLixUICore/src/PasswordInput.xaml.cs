/*
 * A password field built from a masked box and a plain-text box, with a toggle that swaps which
 * one is shown. Edits in either box end in OnPasswordChanged. That method copies the masked box's
 * SecureString into the read-only SecurePassword, recomputes IsPasswordEmpty from whichever box is
 * shown, and raises the bubbling PasswordChanged event. The plain-text box writes every edit
 * through to the masked box, so the masked box always holds the current password. Enter in either
 * box runs PasswordSubmitted, and a non-empty ErrorText calls RaiseLiveRegionChanged on the error
 * block.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvriLix.Resources;
using EvriLix.UI.Core.Extensions;

namespace EvriLix.UI.Core.Controls;

public partial class PasswordInput
{
    /// <summary>
    /// Only code holding this key can set SecurePassword. Consumers can read and bind
    /// SecurePasswordProperty but get no way to write it.
    /// </summary>
    private static readonly DependencyPropertyKey _securePasswordPropertyKey =
        DependencyProperty.RegisterReadOnly(
            name: nameof(SecurePassword),
            propertyType: typeof(SecureString),
            ownerType: typeof(PasswordInput),
            typeMetadata: new());

    public static readonly DependencyProperty SecurePasswordProperty = _securePasswordPropertyKey.DependencyProperty;

    public static readonly RoutedEvent PasswordChangedEvent =
        EventManager.RegisterRoutedEvent(
            name: nameof(PasswordChanged),
            routingStrategy: RoutingStrategy.Bubble,
            handlerType: typeof(RoutedEventHandler),
            ownerType: typeof(PasswordInput));

    public static readonly DependencyProperty PasswordSubmittedProperty =
        DependencyProperty.RegisterAttached(
            nameof(PasswordSubmitted),
            typeof(ICommand),
            typeof(PasswordInput),
            new UIPropertyMetadata(null));

    public static readonly DependencyProperty IsPasswordEmptyProperty =
        DependencyProperty.RegisterAttached(
            nameof(IsPasswordEmpty),
            typeof(bool),
            typeof(PasswordInput),
            new UIPropertyMetadata(default(bool)));

    public static readonly DependencyProperty HintTextProperty =
        DependencyProperty.RegisterAttached(
            nameof(HintText),
            typeof(string),
            typeof(PasswordInput),
            new UIPropertyMetadata(null));

    public static readonly DependencyProperty ErrorTextProperty =
        DependencyProperty.RegisterAttached(
            nameof(ErrorText),
            typeof(string),
            typeof(PasswordInput),
            new UIPropertyMetadata(null, OnErrorTextChanged));

    public static readonly DependencyProperty PasswordShownProperty =
        DependencyProperty.RegisterAttached(
            nameof(PasswordShown),
            typeof(bool),
            typeof(PasswordInput),
            new UIPropertyMetadata(default(bool)));

    /// <summary>
    /// The registered default of IsPasswordEmpty is false, so the constructor sets it to true to
    /// match the empty boxes at start.
    /// </summary>
    public PasswordInput()
    {
        this.InitializeComponent();

        // The DataContext is set on the inner root rather than on the control itself. Internal
        // bindings then resolve against this control, while the DataContext the control inherits
        // from its parent stays untouched for outside bindings.
        PasswordInputRoot.DataContext = this;
        IsPasswordEmpty = true;
    }

    public SecureString? SecurePassword
    {
        get => (SecureString?)GetValue(SecurePasswordProperty);
        protected set => SetValue(_securePasswordPropertyKey, value);
    }

    public event RoutedEventHandler PasswordChanged
    {
        add => AddHandler(PasswordChangedEvent, value);
        remove => RemoveHandler(PasswordChangedEvent, value);
    }

    public ICommand PasswordSubmitted
    {
        get => (ICommand)GetValue(PasswordSubmittedProperty);
        set => SetValue(PasswordSubmittedProperty, value);
    }

    public bool IsPasswordEmpty
    {
        get => (bool)GetValue(IsPasswordEmptyProperty);
        set => SetValue(IsPasswordEmptyProperty, value);
    }

    public string? HintText
    {
        get => (string)GetValue(HintTextProperty);
        set => SetValue(HintTextProperty, value);
    }

    public string? ErrorText
    {
        get => (string)GetValue(ErrorTextProperty);
        set => SetValue(ErrorTextProperty, value);
    }

    private static void OnErrorTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only a non-empty new value makes the call; clearing the error or setting it to an empty
        // string does not.
        if (d is PasswordInput passwordBoxEx &&
            !string.IsNullOrEmpty((string)e.NewValue))
        {
            passwordBoxEx.ErrorTextBlock.RaiseLiveRegionChanged();
        }
    }

    public bool PasswordShown
    {
        get => (bool)GetValue(PasswordShownProperty);
        set => SetValue(PasswordShownProperty, value);
    }

    protected override void OnGotFocus(RoutedEventArgs e)
    {
        base.OnGotFocus(e);
        // Focus given to the control as a whole is passed on to the masked box.
        PasswordBox.Focus();
    }

    private void OnPasswordChanged()
    {
        SecurePassword = PasswordBox.SecurePassword;

        // The shown box is checked so the flag reflects what the user sees; for example, typing
        // "ab" in plain-text mode gives Text.Length 2 and sets it to false.
        if (PasswordShown)
        {
            IsPasswordEmpty = PlainTextPasswordBox.Text.Length == 0;
        }
        else
        {
            IsPasswordEmpty = PasswordBox.SecurePassword.Length == 0;
        }

        RaiseEvent(new(PasswordChangedEvent));
    }

    private void OnToggleShowPassword(object sender, RoutedEventArgs routedEventArgs)
    {
        // PasswordShown is flipped before the Text assignment below, so any change handler that
        // assignment triggers already sees plain-text mode.
        PasswordShown = !PasswordShown;

        if (PasswordShown)
        {
            // The text is copied only when showing. While shown, every edit is written through to
            // the masked box, so nothing needs copying back when hiding.
            PlainTextPasswordBox.Text = PasswordBox.Password;
        }

        if (PasswordShown)
        {
            // When showing, the caret goes to the end; for example, "secret" puts it at index 6.
            SetCaretPositionForTextBox(PlainTextPasswordBox, PlainTextPasswordBox.Text.Length);
        }
        else
        {
            // When hiding, the masked box takes the plain box's caret index, so the cursor keeps
            // its place across the switch.
            SetCaretPositionForPasswordBox(PasswordBox, PlainTextPasswordBox.CaretIndex);
        }
    }

    private void PlainTextPasswordBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        // This write-through keeps PasswordBox authoritative, because SecurePassword is always
        // read from it.
        PasswordBox.Password = PlainTextPasswordBox.Text;

        OnPasswordChanged();
    }

    private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e) => OnPasswordChanged();

    /// <summary>
    /// Both boxes share this handler, so Enter submits in either mode. Nothing runs when
    /// PasswordSubmitted is not set.
    /// </summary>
    private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            PasswordSubmitted?.Execute(null);
        }
    }

    private static void SetCaretPositionForPasswordBox(PasswordBox passwordBox, int index)
    {
        // Any exception from moving the caret or focusing is discarded, so a failed caret move
        // never interrupts the toggle.
        try
        {
            passwordBox.SetCaretIndex(index);
            Keyboard.Focus(passwordBox);
        }
        catch
        {
        }
    }

    private static void SetCaretPositionForTextBox(TextBox textBox, int index)
    {
        try
        {
            textBox.CaretIndex = index;
            Keyboard.Focus(textBox);
        }
        catch
        {
        }
    }
}
