/*
 * Implements a WPF editor toolbar that turns user clicks and combo-box choices into sixteen typed
 * events for a host. Each handler first records what happened in a public field, then packs all
 * the shared fields into an EditorToolBarEventArgs snapshot and raises its one event. The host
 * works in the other direction by writing those same public fields and calling CustomisingMenu,
 * which pushes them back into the buttons, labels and combo boxes. CausedByClick sits between the
 * two directions: while it is false, every handler ignores its input. CustomisingMenu sets it back
 * to true when it finishes. Separate lock and unlock methods enable or disable groups of controls
 * for editing and browse views.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Ralsalio.Outlook.WPF
{
	/// <summary>
	/// Interaction logic for EditorToolBar.xaml
	/// </summary>
	public partial class EditorToolBar
	{
		/// <summary>
		/// Shared by all sixteen events, so every subscriber gets the same full snapshot of toolbar
		/// fields, whichever control fired.
		/// </summary>
		public delegate void EditorToolBarEventHandler(object sender, EditorToolBarEventArgs args);

		/// <summary>
		/// Each of these events is raised from exactly one handler below, only when CausedByClick
		/// is true, and only after a null check, so an event with no subscribers is silently
		/// skipped.
		/// </summary>
		public event EditorToolBarEventHandler FontNameChange;
		public event EditorToolBarEventHandler FontSizeChange;
		public event EditorToolBarEventHandler BoldButtonClick;
		public event EditorToolBarEventHandler ItalicButtonClick;
		public event EditorToolBarEventHandler UnderlineButtonClick;
		public event EditorToolBarEventHandler FontColorButtonClick;
		public event EditorToolBarEventHandler LeftButtonClick;
		public event EditorToolBarEventHandler CenterButtonClick;
		public event EditorToolBarEventHandler RightButtonClick;
		public event EditorToolBarEventHandler FillButtonClick;
		public event EditorToolBarEventHandler RalsalioCardButtonClick;
	    public event EditorToolBarEventHandler RalsalioImageButtonClick;
		public event EditorToolBarEventHandler RemoveButtonClick;
		public event EditorToolBarEventHandler RemoveImageButtonClick;
		public event EditorToolBarEventHandler ImageButtonClick;
		public event EditorToolBarEventHandler HyperlinkButtonClick;

        /// <summary>
        /// Despite the name, this holds the last chosen font family name, not a flag. Empty means
        /// none has been chosen since Init. CustomisingMenu selects this name in FontComboBox when
        /// it is set.
        /// </summary>
        public string _isFontNameChanged;
        /// <summary>
        /// Holds the last chosen size as text, such as "12", matching the strings in FontSizeList
        /// so CustomisingMenu can select it by equality.
        /// </summary>
        public string _isFontSizeChanged;
        /// <summary>
        /// Path of the attached card file, read only by CustomisingMenu to build the attachment
        /// label; it is not passed in the event args.
        /// </summary>
        public string _Attachment;
        /// <summary>
        /// Non-empty means an image is present; CustomisingMenu uses it only to choose between the
        /// Add and Change wording and to show RemoveImageButton. Like _Attachment, it is not in the
        /// event args.
        /// </summary>
        public string _Image;

        /// <summary>
        /// Bold, italic and underline mirror their buttons' checked state. The three alignment
        /// flags are kept one-of-three by their handlers. The remaining flags only ever go from
        /// false to true in this class, and only Init resets them.
        /// </summary>
        public bool _isBoldClicked;
        public bool _isItalicClicked;
        public bool _isUnderClicked;
        public bool _isFontColorClicked;
        public bool _isLeftClicked;
        public bool _isCenterClicked;
        public bool _isRightClicked;
        public bool _isFillClicked;
        public bool _isRalsalioButtonClicked;
        public bool _isRalsalioImageClicked;
        public bool _isRemoveButtonClicked;
        public bool _isRemoveImageButtonClicked;
        public bool _isImageClicked;
        public bool _isHyperlinkClicked;
        /// <summary>
        /// These two strings are never written in this class; they are copied into the ImageRemove
        /// and CardRemove Tags by CustomisingMenu and forwarded unchanged in every event args.
        /// </summary>
        public string _ImageRemove;
        public string _CardRemove;

        /// <summary>
        /// Gate for every handler: while false, clicks and selection changes update no fields and
        /// raise no events. It starts true, and the only place this class assigns it is the end of
        /// CustomisingMenu, where it is set back to true.
        /// </summary>
        public bool CausedByClick = true;

	    /// <summary>
	    /// Private hover state for the Image label: set by a RemoveImageButton click, cleared on
	    /// entering RalsalioImage, and checked on leaving it.
	    /// </summary>
	    bool isRemoveImageClicked = false;

        /// <summary>
        /// Source list for the size combo box; Unloaded clears and nulls it, and Init builds a
        /// fresh one so a later load works again.
        /// </summary>
        private List<string> FontSizeList = new List<string>();

        /// <summary>
        /// Resets every recorded field and the private hover flag to empty or false. It then fills
        /// both combo boxes and puts the controls in their "nothing attached" state. The signature
        /// matches an event handler, so it runs in response to whatever event the markup wires it
        /// to.
        /// </summary>
        private void Init(object sender, EventArgs e)
        {
            _isFontNameChanged = string.Empty;
            _isFontSizeChanged = string.Empty;
            _Attachment = string.Empty;
            _Image = string.Empty;
            
            _isBoldClicked = false;
            _isItalicClicked = false;
            _isUnderClicked = false;
            _isFontColorClicked = false;
            _isLeftClicked = false;
            _isCenterClicked = false;
            _isRightClicked = false;
            _isFillClicked = false;
            _isRalsalioButtonClicked = false;
		    _isRalsalioImageClicked = false;
            _isRemoveButtonClicked = false;
            _isRemoveImageButtonClicked = false;
            _isImageClicked = false;
            _isHyperlinkClicked = false;
            isRemoveImageClicked = false;

            // A new list rather than Clear, because Unloaded leaves the field null and calling
            // Clear on it would throw.
            FontSizeList = new List<string>();
            FontSizeList.Add("8");
            FontSizeList.Add("9");
            FontSizeList.Add("10");
            FontSizeList.Add("11");
            FontSizeList.Add("12");
            FontSizeList.Add("14");
            FontSizeList.Add("16");
            FontSizeList.Add("18");
            FontSizeList.Add("20");
            FontSizeList.Add("22");
            FontSizeList.Add("24");
            FontSizeList.Add("26");
            FontSizeList.Add("28");
            FontSizeList.Add("36");
            FontSizeList.Add("48");
            FontSizeList.Add("72");
            // Sizes are strings, so the values read back in FontSize_SelectionChanged and written
            // in CustomisingMenu compare as text.
            FontSizeComboBox.ItemsSource = FontSizeList;

            // Unlike the size box, fonts go into Items directly rather than through ItemsSource.
            FillFontComboBox();
            // Left starts checked even though _isLeftClicked stays false. A later CustomisingMenu
            // call with no alignment flag set unchecks all three.
            Left.IsChecked = true;
            Center.IsChecked = false;
            Right.IsChecked = false;
            // The leading space matches the format CustomisingMenu uses for attachment names.
            AttachmentLabel.Content = " None";

            // Collapsed until CustomisingMenu sees a non-empty _Attachment.
            RemoveButton.Visibility = System.Windows.Visibility.Collapsed;
        }

	    /// <summary>
	    /// Lists the installed font families through System.Drawing and adds each family name as a
	    /// plain string. Add appends to whatever Items already holds.
	    /// </summary>
	    private void FillFontComboBox()
	    {
            // InstalledFontCollection enumerates the fonts installed on the machine when it is
            // created.
            System.Drawing.Text.InstalledFontCollection allFonts = new System.Drawing.Text.InstalledFontCollection();

            foreach (var fontFamily in allFonts.Families)
            {
                FontComboBox.Items.Add(fontFamily.Name);
            }
	    }

        /// <summary>
        /// Pushes the public fields into the controls, the reverse of the click handlers. The host
        /// sets the fields first and then calls this. Selecting items here raises SelectionChanged,
        /// and each IsChecked change alters a button's state. Clearing CausedByClick beforehand
        /// keeps the font handlers from treating these changes as user input; the method sets it
        /// back to true at its end.
        /// </summary>
        public void CustomisingMenu()
        {
            // An empty name leaves the current selection alone instead of clearing it.
            if (!String.IsNullOrEmpty(_isFontNameChanged))
            {
                // Raises Font_SelectionChanged, which records and re-raises the name as
                // FontNameChange if CausedByClick is still true.
                FontComboBox.SelectedItem = _isFontNameChanged;
            }

            if (!String.IsNullOrEmpty(_isFontSizeChanged) )
            {
                // Same for sizes: a value such as "14" matches the "14" entry in FontSizeList by
                // string equality.
                FontSizeComboBox.SelectedItem = _isFontSizeChanged;
            }

            // Unlike the font fields, the three style flags always overwrite their buttons, so
            // false unchecks them.
            if (_isBoldClicked)
            {
                Bold.IsChecked = true;
            }
            else
            {
                Bold.IsChecked = false;
            }

            if (_isItalicClicked)
            {
                Italic.IsChecked = true;
            }
            else
            {
                Italic.IsChecked = false;
            }

            if (_isUnderClicked)
            {
                Underline.IsChecked = true;
            }
            else
            {
                Underline.IsChecked = false;
            }

            // With no alignment flag set, all three buttons are unchecked, overriding the Left
            // default that Init sets.
            if (!_isLeftClicked && !_isCenterClicked && !_isRightClicked)
            {
                Left.IsChecked = false;
                Center.IsChecked = false;
                Right.IsChecked = false;
            }
            else
            {
                // These are three separate ifs, not else-ifs, so if the public fields hold more
                // than one true flag, the last one wins. For example, Left and Right both true
                // leaves only Right checked.
                if (_isLeftClicked)
                {
                    Left.IsChecked = true;
                    Center.IsChecked = false;
                    Right.IsChecked = false;
                }

                if (_isCenterClicked)
                {
                    Left.IsChecked = false;
                    Center.IsChecked = true;
                    Right.IsChecked = false;
                }

                if (_isRightClicked)
                {
                    Left.IsChecked = false;
                    Center.IsChecked = false;
                    Right.IsChecked = true;
                }
            }

            // A card and the separate picture button exclude each other. While a card is attached,
            // RalsalioImage is disabled.
            if (!String.IsNullOrEmpty(_Attachment)) 
            {
			    // Keeps only the file name. For example, C:\Cards\Sales.astr becomes Sales.astr
			    // and then Sales after the next line.
			    string fileName = System.IO.Path.GetFileName(_Attachment);
			    // Replace removes every occurrence of ".astr", not just a trailing extension.
			    fileName = fileName.Replace(".astr", "");

			    Card.Content = string.Format("Change {0} Card :", Product.Ralsalio);
				AttachmentLabel.Content = " " + fileName;
                // Visible is not enough on its own, because LockToolBarForBrowseView disables this
                // button; the next line enables it again.
                RemoveButton.Visibility = System.Windows.Visibility.Visible;
                RemoveButton.IsEnabled = true;
                RalsalioImage.IsEnabled = false;

            }
            else
            {
				// With no card, the label reads " None", RemoveButton is collapsed, and
				// RalsalioImage is enabled again.
				Card.Content = string.Format("Attach {0} Card :", Product.Ralsalio);
				AttachmentLabel.Content = " None";
                RemoveButton.Visibility = System.Windows.Visibility.Collapsed;
                RalsalioImage.IsEnabled = true;
            }

            // This only switches the label and the remove button. RalsalioImage is enabled or
            // disabled by the card branch above.
            if (!String.IsNullOrEmpty(_Image))
            {
                // Only the wording and RemoveImageButton change here. The button is made visible
                // and enabled, since LockToolBar collapses it and LockToolBarForBrowseView
                // disables it.
                Image.Content = string.Format("Change {0} Image", Product.Ralsalio);
                RemoveImageButton.Visibility = System.Windows.Visibility.Visible;
                RemoveImageButton.IsEnabled = true;
               

            }
            else
            {
                // With no image, RemoveImageButton is collapsed but its IsEnabled is left as it
                // was.
                Image.Content = string.Format("Add {0} Image", Product.Ralsalio);
                RemoveImageButton.Visibility = System.Windows.Visibility.Collapsed;
            }

            // The Tags carry the host-supplied strings on the controls themselves; an empty string
            // is stored as null, not as "".
            if (!String.IsNullOrEmpty(_ImageRemove))
            {
                ImageRemove.Tag = _ImageRemove;
            }
            else
            {
                ImageRemove.Tag = null;
            }

            if (!String.IsNullOrEmpty(_CardRemove))
            {
                CardRemove.Tag = _CardRemove;
            }
            else
            {
                CardRemove.Tag = null;
            }

            // Re-arms the handlers after all programmatic changes above, so the next real click or
            // selection raises an event again.
            CausedByClick = true;
        }

        /// <summary>
        /// Disables the editing controls and the attachment label for a read-only state.
        /// RemoveButton is left as it was. RemoveImageButton is hidden rather than disabled, and
        /// only CustomisingMenu makes it visible again.
        /// </summary>
        public void LockToolBar()
        {
            FontComboBox.IsEnabled = false;
            FontSizeComboBox.IsEnabled = false;
            Bold.IsEnabled = false;
            Italic.IsEnabled = false;
            Underline.IsEnabled = false;
            FontColor.IsEnabled = false;
            Left.IsEnabled = false;
            Center.IsEnabled = false;
            Right.IsEnabled = false;
            ImageButton.IsEnabled = false;
            Hyperlink.IsEnabled = false;
            RalsalioCard.IsEnabled = false;
            RalsalioImage.IsEnabled = false;
            AttachmentLabel.IsEnabled = false;

            // Collapsed, not disabled, so it takes no space; UnlockToolBar does not restore it.
            RemoveImageButton.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Re-enables RalsalioImage unconditionally, even when a card is attached. Call
        /// CustomisingMenu afterwards to restore the card rule.
        /// </summary>
        public void UnlockToolBar()
        {
            // Re-enables the same controls LockToolBar disables. The remove buttons' visibility
            // and enabled state are left as they are.
            FontComboBox.IsEnabled = true;
            FontSizeComboBox.IsEnabled = true;
            Bold.IsEnabled = true;
            Italic.IsEnabled = true;
            Underline.IsEnabled = true;
            FontColor.IsEnabled = true;
            Left.IsEnabled = true;
            Center.IsEnabled = true;
            Right.IsEnabled = true;
            ImageButton.IsEnabled = true;
            Hyperlink.IsEnabled = true;
            RalsalioCard.IsEnabled = true;
            RalsalioImage.IsEnabled = true;
            AttachmentLabel.IsEnabled = true;
        }

        /// <summary>
        /// Same set as LockToolBar, except that both remove buttons are disabled while staying
        /// visible, so the toolbar keeps its layout.
        /// </summary>
        public void LockToolBarForBrowseView()
        {
            FontComboBox.IsEnabled = false;
            FontSizeComboBox.IsEnabled = false;
            Bold.IsEnabled = false;
            Italic.IsEnabled = false;
            Underline.IsEnabled = false;
            FontColor.IsEnabled = false;
            Left.IsEnabled = false;
            Center.IsEnabled = false;
            Right.IsEnabled = false;
            ImageButton.IsEnabled = false;
            Hyperlink.IsEnabled = false;
            RalsalioCard.IsEnabled = false;
            RalsalioImage.IsEnabled = false;
            AttachmentLabel.IsEnabled = false;
            RemoveImageButton.IsEnabled = false;
            RemoveButton.IsEnabled = false;
        }


        /// <summary>
        /// Hides the overflow part of the ToolBar template. FindName looks up the named element
        /// "OverflowGrid" in the applied template; if the template has no such part, nothing
        /// changes.
        /// </summary>
        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            var toolBar = sender as ToolBar;
            var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (overflowGrid != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }
        }

		/// <summary>
		/// Every click handler follows this pattern: record the action in its field, then raise the
		/// event with a snapshot of all toolbar fields. Most flags are set to true here and never
		/// cleared outside Init and the alignment handlers, so the args describe every action since
		/// the last load, not just this one. Bold, italic and underline follow their buttons' checked state.
		/// </summary>
		private void Bold_Click(object sender, RoutedEventArgs e)
		{
		    // With CausedByClick false, the button's state still changes but the field and
		    // subscribers are left untouched.
		    if (CausedByClick)
		    {
                // IsChecked is a nullable bool, so "== true" treats both unchecked and
                // indeterminate as not bold.
                _isBoldClicked = Bold.IsChecked == true;
                // Argument order is fixed: the two font strings, then fourteen flags, then the two
                // remove Tags strings. The same list is repeated in every handler, so a change to
                // the args constructor has to be made in all sixteen.
                var args = new EditorToolBarEventArgs(_isFontNameChanged,
                                                       _isFontSizeChanged,
                                                       _isBoldClicked,
                                                       _isItalicClicked,
                                                       _isUnderClicked,
                                                       _isFontColorClicked,
                                                       _isLeftClicked,
                                                       _isCenterClicked,
                                                       _isRightClicked,
                                                       _isFillClicked,
                                                       _isRalsalioButtonClicked,
                                                       _isRalsalioImageClicked,
                                                       _isRemoveButtonClicked,
                                                       _isRemoveImageButtonClicked,
                                                       _isImageClicked,
                                                       _isHyperlinkClicked,
                                                       _ImageRemove,
                                                       _CardRemove);
                // Subscribers receive the fields after the update, so _isBoldClicked matches the
                // button in the args.
                if (BoldButtonClick != null) BoldButtonClick(this, args);
		    }
		}

		private void Italic_Click(object sender, RoutedEventArgs e)
		{
            if (CausedByClick)
            {
                // As with Bold, the flag follows the button, so a second click reports italic
                // as off.
                _isItalicClicked = Italic.IsChecked == true;
                var args = new EditorToolBarEventArgs(_isFontNameChanged,
                                                       _isFontSizeChanged,
                                                       _isBoldClicked,
                                                       _isItalicClicked,
                                                       _isUnderClicked,
                                                       _isFontColorClicked,
                                                       _isLeftClicked,
                                                       _isCenterClicked,
                                                       _isRightClicked,
                                                       _isFillClicked,
                                                       _isRalsalioButtonClicked,
                                                       _isRalsalioImageClicked,
                                                       _isRemoveButtonClicked,
                                                       _isRemoveImageButtonClicked,
                                                       _isImageClicked,
                                                       _isHyperlinkClicked,
                                                       _ImageRemove,
                                                       _CardRemove
                    );
                // Raised only after the flag update, as in Bold.
                if (ItalicButtonClick != null) ItalicButtonClick(this, args);
            }
		}

		private void Underline_Click(object sender, RoutedEventArgs e)
		{
            if (CausedByClick)
            {
                // Same rule as Bold: the flag follows the button.
                _isUnderClicked = Underline.IsChecked == true;
                var args = new EditorToolBarEventArgs(_isFontNameChanged,
                                                       _isFontSizeChanged,
                                                       _isBoldClicked,
                                                       _isItalicClicked,
                                                       _isUnderClicked,
                                                       _isFontColorClicked,
                                                       _isLeftClicked,
                                                       _isCenterClicked,
                                                       _isRightClicked,
                                                       _isFillClicked,
                                                       _isRalsalioButtonClicked,
                                                       _isRalsalioImageClicked,
                                                       _isRemoveButtonClicked,
                                                       _isRemoveImageButtonClicked,
                                                       _isImageClicked,
                                                       _isHyperlinkClicked,
                                                       _ImageRemove,
                                                       _CardRemove);
                if (UnderlineButtonClick != null) UnderlineButtonClick(this, args);
            }
		}

		/// <summary>
		/// Records only that the button was used; the colour itself is not stored here, and the
		/// flag stays true until the next Init.
		/// </summary>
		private void FontColor_Click(object sender, RoutedEventArgs e)
		{
            if (CausedByClick)
            {
                _isFontColorClicked = true;
                var args = new EditorToolBarEventArgs(_isFontNameChanged,
                                                       _isFontSizeChanged,
                                                       _isBoldClicked,
                                                       _isItalicClicked,
                                                       _isUnderClicked,
                                                       _isFontColorClicked,
                                                       _isLeftClicked,
                                                       _isCenterClicked,
                                                       _isRightClicked,
                                                       _isFillClicked,
                                                       _isRalsalioButtonClicked,
                                                       _isRalsalioImageClicked,
                                                       _isRemoveButtonClicked,
                                                       _isRemoveImageButtonClicked,
                                                       _isImageClicked,
                                                       _isHyperlinkClicked,
                                                       _ImageRemove,
                                                       _CardRemove);
                if (FontColorButtonClick != null) FontColorButtonClick(this, args);
            }
		}

		/// <summary>
		/// Sets both the fields and the buttons. The fields keep one alignment flag true for later
		/// CustomisingMenu calls, and the buttons are forced into a one-of-three state whatever the
		/// click did to them.
		/// </summary>
		private void Left_Click(object sender, RoutedEventArgs e)
		{
            if (CausedByClick)
            {
                _isLeftClicked = true;
                _isCenterClicked = false;
                _isRightClicked = false;

                // Without these, Center or Right could stay checked next to Left, or clicking an
                // already-checked Left could leave it unchecked.
                Left.IsChecked = true;
                Center.IsChecked = false;
                Right.IsChecked = false;
                var args = new EditorToolBarEventArgs(_isFontNameChanged,
                                                       _isFontSizeChanged,
                                                       _isBoldClicked,
                                                       _isItalicClicked,
                                                       _isUnderClicked,
                                                       _isFontColorClicked,
                                                       _isLeftClicked,
                                                       _isCenterClicked,
                                                       _isRightClicked,
                                                       _isFillClicked,
                                                       _isRalsalioButtonClicked,
                                                       _isRalsalioImageClicked,
                                                       _isRemoveButtonClicked,
                                                       _isRemoveImageButtonClicked,
                                                       _isImageClicked,
                                                       _isHyperlinkClicked,
                                                       _ImageRemove,
                                                       _CardRemove);
                if (LeftButtonClick != null) LeftButtonClick(this, args);
            }
		}

		/// <summary>
		/// Mirror of Left_Click with Center as the single true flag and checked button.
		/// </summary>
		private void Center_Click(object sender, RoutedEventArgs e)
		{
            if (CausedByClick)
            {
                _isLeftClicked = false;
                _isCenterClicked = true;
                _isRightClicked = false;

                Left.IsChecked = false;
                Center.IsChecked = true;
                Right.IsChecked = false;
                var args = new EditorToolBarEventArgs(_isFontNameChanged,
                                                       _isFontSizeChanged,
                                                       _isBoldClicked,
                                                       _isItalicClicked,
                                                       _isUnderClicked,
                                                       _isFontColorClicked,
                                                       _isLeftClicked,
                                                       _isCenterClicked,
                                                       _isRightClicked,
                                                       _isFillClicked,
                                                       _isRalsalioButtonClicked,
                                                       _isRalsalioImageClicked,
                                                       _isRemoveButtonClicked,
                                                       _isRemoveImageButtonClicked,
                                                       _isImageClicked,
                                                       _isHyperlinkClicked,
                                                       _ImageRemove,
                                                       _CardRemove);
                if (CenterButtonClick != null) CenterButtonClick(this, args);
		    }
		}

		/// <summary>
		/// Mirror of Left_Click with Right as the single true flag and checked button.
		/// </summary>
		private void Right_Click(object sender, RoutedEventArgs e)
		{
            if (CausedByClick)
            {
                _isLeftClicked = false;
                _isCenterClicked = false;
                _isRightClicked = true;

                Left.IsChecked = false;
                Center.IsChecked = false;
                Right.IsChecked = true;
                var args = new EditorToolBarEventArgs(_isFontNameChanged,
                                                       _isFontSizeChanged,
                                                       _isBoldClicked,
                                                       _isItalicClicked,
                                                       _isUnderClicked,
                                                       _isFontColorClicked,
                                                       _isLeftClicked,
                                                       _isCenterClicked,
                                                       _isRightClicked,
                                                       _isFillClicked,
                                                       _isRalsalioButtonClicked,
                                                       _isRalsalioImageClicked,
                                                       _isRemoveButtonClicked,
                                                       _isRemoveImageButtonClicked,
                                                       _isImageClicked,
                                                       _isHyperlinkClicked,
                                                       _ImageRemove,
                                                       _CardRemove);
                if (RightButtonClick != null) RightButtonClick(this, args);
            }
		}

		/// <summary>
		/// Fill is not part of the three-way alignment group: it neither clears nor is cleared by
		/// Left, Center or Right, and CustomisingMenu never touches its button.
		/// </summary>
		private void Fill_Click(object sender, RoutedEventArgs e)
		{
            if (CausedByClick)
            {
                _isFillClicked = true;
                var args = new EditorToolBarEventArgs(_isFontNameChanged,
                                                       _isFontSizeChanged,
                                                       _isBoldClicked,
                                                       _isItalicClicked,
                                                       _isUnderClicked,
                                                       _isFontColorClicked,
                                                       _isLeftClicked,
                                                       _isCenterClicked,
                                                       _isRightClicked,
                                                       _isFillClicked,
                                                       _isRalsalioButtonClicked,
                                                       _isRalsalioImageClicked,
                                                       _isRemoveButtonClicked,
                                                       _isRemoveImageButtonClicked,
                                                       _isImageClicked,
                                                       _isHyperlinkClicked,
                                                       _ImageRemove,
                                                       _CardRemove);
                if (FillButtonClick != null) FillButtonClick(this, args);
            }
		}

		/// <summary>
		/// Only raises the request; the card path arrives later through _Attachment and a
		/// CustomisingMenu call.
		/// </summary>
		private void RalsalioCard_Click(object sender, RoutedEventArgs e)
		{
            if (CausedByClick)
            {
                _isRalsalioButtonClicked = true;
                var args = new EditorToolBarEventArgs(_isFontNameChanged,
                                                       _isFontSizeChanged,
                                                       _isBoldClicked,
                                                       _isItalicClicked,
                                                       _isUnderClicked,
                                                       _isFontColorClicked,
                                                       _isLeftClicked,
                                                       _isCenterClicked,
                                                       _isRightClicked,
                                                       _isFillClicked,
                                                       _isRalsalioButtonClicked,
                                                       _isRalsalioImageClicked,
                                                       _isRemoveButtonClicked,
                                                       _isRemoveImageButtonClicked,
                                                       _isImageClicked,
                                                       _isHyperlinkClicked,
                                                       _ImageRemove,
                                                       _CardRemove);
                if (RalsalioCardButtonClick != null) RalsalioCardButtonClick(this, args);
            }
		}

		/// <summary>
		/// While a card is attached, CustomisingMenu disables this button, so this handler only
		/// runs when no card is set or after UnlockToolBar.
		/// </summary>
		private void RalsalioImage_Click(object sender, RoutedEventArgs e)
		{
            if (CausedByClick)
            {
                _isRalsalioImageClicked = true;
                var args = new EditorToolBarEventArgs(_isFontNameChanged,
                                                       _isFontSizeChanged,
                                                       _isBoldClicked,
                                                       _isItalicClicked,
                                                       _isUnderClicked,
                                                       _isFontColorClicked,
                                                       _isLeftClicked,
                                                       _isCenterClicked,
                                                       _isRightClicked,
                                                       _isFillClicked,
                                                       _isRalsalioButtonClicked,
                                                       _isRalsalioImageClicked,
                                                       _isRemoveButtonClicked,
                                                       _isRemoveImageButtonClicked,
                                                       _isImageClicked,
                                                       _isHyperlinkClicked,
                                                       _ImageRemove,
                                                       _CardRemove);
                if (RalsalioImageButtonClick != null) RalsalioImageButtonClick(this, args);
            }
		}

		/// <summary>
		/// Sets the flag and raises the request. _Attachment is not cleared here; the label and
		/// button change only when the host updates the field and calls CustomisingMenu.
		/// </summary>
		private void RemoveButton_Click(object sender, RoutedEventArgs e)
		{
            if (CausedByClick)
            {
                _isRemoveButtonClicked = true;
                var args = new EditorToolBarEventArgs(_isFontNameChanged,
                                                       _isFontSizeChanged,
                                                       _isBoldClicked,
                                                       _isItalicClicked,
                                                       _isUnderClicked,
                                                       _isFontColorClicked,
                                                       _isLeftClicked,
                                                       _isCenterClicked,
                                                       _isRightClicked,
                                                       _isFillClicked,
                                                       _isRalsalioButtonClicked,
                                                       _isRalsalioImageClicked,
                                                       _isRemoveButtonClicked,
                                                       _isRemoveImageButtonClicked,
                                                       _isImageClicked,
                                                       _isHyperlinkClicked,
                                                       _ImageRemove,
                                                       _CardRemove);
                if (RemoveButtonClick != null) RemoveButtonClick(this, args);
            }
		}

		/// <summary>
		/// Updates two separate flags: the public one goes into the args, and the private one keeps
		/// the hover wording.
		/// </summary>
		private void RemoveImageButton_Click(object sender, RoutedEventArgs e)
		{
            if (CausedByClick)
            {
                // Tells RalsalioImage_MouseLeave not to overwrite the Image label's text.
                isRemoveImageClicked = true;

                _isRemoveImageButtonClicked = true;
                var args = new EditorToolBarEventArgs(_isFontNameChanged,
                                                       _isFontSizeChanged,
                                                       _isBoldClicked,
                                                       _isItalicClicked,
                                                       _isUnderClicked,
                                                       _isFontColorClicked,
                                                       _isLeftClicked,
                                                       _isCenterClicked,
                                                       _isRightClicked,
                                                       _isFillClicked,
                                                       _isRalsalioButtonClicked,
                                                       _isRalsalioImageClicked,
                                                       _isRemoveButtonClicked,
                                                       _isRemoveImageButtonClicked,
                                                       _isImageClicked,
                                                       _isHyperlinkClicked,
                                                       _ImageRemove,
                                                       _CardRemove);
                if (RemoveImageButtonClick != null) RemoveImageButtonClick(this, args);
            }
		}

		private void Image_Click(object sender, RoutedEventArgs e)
		{
            if (CausedByClick)
            {
                // Refers to the Image toolbar button, not the RalsalioImage picture button.
                _isImageClicked = true;
                var args = new EditorToolBarEventArgs(_isFontNameChanged,
                                                       _isFontSizeChanged,
                                                       _isBoldClicked,
                                                       _isItalicClicked,
                                                       _isUnderClicked,
                                                       _isFontColorClicked,
                                                       _isLeftClicked,
                                                       _isCenterClicked,
                                                       _isRightClicked,
                                                       _isFillClicked,
                                                       _isRalsalioButtonClicked,
                                                       _isRalsalioImageClicked,
                                                       _isRemoveButtonClicked,
                                                       _isRemoveImageButtonClicked,
                                                       _isImageClicked,
                                                       _isHyperlinkClicked,
                                                       _ImageRemove,
                                                       _CardRemove);
                // Raised with _isImageClicked true; _Image itself is left for the host to set.
                if (ImageButtonClick != null) ImageButtonClick(this, args);
            }
		}

		/// <summary>
		/// Like the other action buttons, the flag only goes to true and stays set until Init.
		/// </summary>
		private void Hyperlink_Click(object sender, RoutedEventArgs e)
		{
            if (CausedByClick)
            {
                _isHyperlinkClicked = true;
                var args = new EditorToolBarEventArgs(_isFontNameChanged,
                                                       _isFontSizeChanged,
                                                       _isBoldClicked,
                                                       _isItalicClicked,
                                                       _isUnderClicked,
                                                       _isFontColorClicked,
                                                       _isLeftClicked,
                                                       _isCenterClicked,
                                                       _isRightClicked,
                                                       _isFillClicked,
                                                       _isRalsalioButtonClicked,
                                                       _isRalsalioImageClicked,
                                                       _isRemoveButtonClicked,
                                                       _isRemoveImageButtonClicked,
                                                       _isImageClicked,
                                                       _isHyperlinkClicked,
                                                       _ImageRemove,
                                                       _CardRemove);
                if (HyperlinkButtonClick != null) HyperlinkButtonClick(this, args);
            }
		}

		/// <summary>
		/// Runs for user choices and for SelectedItem changes made by CustomisingMenu; the
		/// CausedByClick check below decides whether either one reaches subscribers.
		/// </summary>
		private void Font_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            if (CausedByClick)
            {
                // A cleared selection reports a null SelectedValue; returning early keeps the
                // previous name instead of storing an empty one.
                if (FontComboBox.SelectedValue == null) return;
                // Items are family-name strings, so ToString returns the name itself.
                var fontOption = FontComboBox.SelectedValue.ToString();
                _isFontNameChanged = fontOption;
                var args = new EditorToolBarEventArgs(_isFontNameChanged,
                                                       _isFontSizeChanged,
                                                       _isBoldClicked,
                                                       _isItalicClicked,
                                                       _isUnderClicked,
                                                       _isFontColorClicked,
                                                       _isLeftClicked,
                                                       _isCenterClicked,
                                                       _isRightClicked,
                                                       _isFillClicked,
                                                       _isRalsalioButtonClicked,
                                                       _isRalsalioImageClicked,
                                                       _isRemoveButtonClicked,
                                                       _isRemoveImageButtonClicked,
                                                       _isImageClicked,
                                                       _isHyperlinkClicked,
                                                       _ImageRemove,
                                                       _CardRemove);
                if (FontNameChange != null) FontNameChange(this, args);
            }
		}

		/// <summary>
		/// Same flow as the font handler, storing the chosen size text, for example "16".
		/// </summary>
		private void FontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            if (CausedByClick)
            {
                // Items come from FontSizeList, so the value is one of those strings, such as
                // "16".
                var fontOption = FontSizeComboBox.SelectedValue.ToString();
                _isFontSizeChanged = fontOption;
                var args = new EditorToolBarEventArgs(_isFontNameChanged,
                                                       _isFontSizeChanged,
                                                       _isBoldClicked,
                                                       _isItalicClicked,
                                                       _isUnderClicked,
                                                       _isFontColorClicked,
                                                       _isLeftClicked,
                                                       _isCenterClicked,
                                                       _isRightClicked,
                                                       _isFillClicked,
                                                       _isRalsalioButtonClicked,
                                                       _isRalsalioImageClicked,
                                                       _isRemoveButtonClicked,
                                                       _isRemoveImageButtonClicked,
                                                       _isImageClicked,
                                                       _isHyperlinkClicked,
                                                       _ImageRemove,
                                                       _CardRemove);
                if (FontSizeChange != null) FontSizeChange(this, args);
            }
		}

        /// <summary>
        /// Frees the size list when the control unloads. The field is null afterwards, until Init
        /// builds a new list.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            FontSizeList.Clear();
            FontSizeList = null;
        }

		/************* Hover Over **************/

		private void RemoveButton_MouseEnter(object sender, MouseEventArgs e)
		{
			// Turns the attachment name red while the pointer is over the remove button, marking
			// the name that a click would remove.
			AttachmentLabel.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Red);
		}

		private void RemoveButton_MouseLeave(object sender, MouseEventArgs e)
		{
			// Restores black on leave. A new brush is created on each hover change.
			AttachmentLabel.Foreground = new System.Windows.Media.SolidColorBrush(Colors.Black);
		}

	    /// <summary>
	    /// Hovering the picture button changes the Image label to the Remove wording.
	    /// </summary>
	    private void RalsalioImage_MouseEnter(object sender, MouseEventArgs e)
	    {
	        // Cleared on entry, so only a RemoveImageButton click between entering and leaving
	        // RalsalioImage keeps the Remove wording.
	        isRemoveImageClicked = false;
            Image.Content = string.Format("Remove {0} Image", Product.Ralsalio);
	    }

	    /// <summary>
	    /// On leave, the label is set back to the Change wording unless a removal was clicked
	    /// during the hover.
	    /// </summary>
	    private void RalsalioImage_MouseLeave(object sender, MouseEventArgs e)
	    {
	        // The Change wording is written whatever _Image holds. Choosing between Add and Change
	        // is done only in CustomisingMenu.
	        if (!isRemoveImageClicked)
	        {
	            Image.Content = string.Format("Change {0} Image",
	                                            Product.Ralsalio);
	        }
	    }

        #region Help View

        /// <summary>
        /// Shows a fixed information dialog with Product.OutlookAddInR as its caption. It changes
        /// no fields and raises no events.
        /// </summary>
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("You can copy and paste your existing signature or other text directly into the signature box below.\nThis is useful if you want a signature to contain different fonts styles.", Product.OutlookAddInR, MessageBoxButton.OK, MessageBoxImage.Information);
        }
		#endregion
	}
}
