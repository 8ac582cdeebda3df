/*
 * Carries one editor toolbar action to event handlers: a font name and size as strings, a set of
 * flags saying which toolbar buttons were clicked, and the names of an image and a card to remove.
 * The constructor copies its eighteen arguments by position into private fields. Each property
 * then reads and writes its field directly, so a handler can change any value after the object is
 * built. Nothing checks the strings or limits how many flags are true at once.
 */
using System;

namespace Ralsalio.Outlook.WPF
{
    public class EditorToolBarEventArgs : EventArgs
    {
        private string _fontName;
        private string _fontSize;
        private bool _boldClick;
        private bool _italicClick;
        private bool _underClick;
        private bool _fontColorClick;
        private bool _leftClick;
        private bool _centerClick;
        private bool _rightClick;
        private bool _fillClick;
        private bool _ralsalioCard;
        private bool _ralsalioImage;
        private bool _removeButton;
        private bool _removeImageButton;
        private bool _imageClick;
        private bool _hyperlinkClick;
        private string _imageRemove;
        private string _cardRemove;

        /// <summary>
        /// The bool parameters run in a different order from the properties below, and swapped
        /// bools still compile. For example, the sixteenth argument (hyperlink) sets
        /// HyperlinkClick, while the fifteenth (image) sets ImageClick.
        /// </summary>
        public EditorToolBarEventArgs(string fontname, string fontsize, bool bold, bool italic, bool under,
            bool fontcolor, bool left, bool center, bool right, bool fill, bool card, bool ralsalioimage, bool remove,
            bool removeimage, bool image, bool hyperlink, string imagename, string cardname)
        {
            _fontName = fontname; 
            _fontSize = fontsize;
            _boldClick = bold;
            _italicClick = italic;
            _underClick = under;
            _fontColorClick = fontcolor;
            _leftClick = left;
            _centerClick = center;
            _rightClick = right;
            _fillClick = fill;
            _ralsalioCard = card;
            _ralsalioImage = ralsalioimage;
            // The remove and removeimage flags are stored in _removeButton and _removeImageButton,
            // which RemoveClick and RemoveImageClick expose.
            _removeButton = remove;
            _removeImageButton = removeimage;
            _imageClick = image;
            _hyperlinkClick = hyperlink;
            // The imagename and cardname arguments are stored as given, null included, and are
            // read back through ImageRemove and CardRemove.
            _imageRemove = imagename;
            _cardRemove = cardname;
        }

        /// <summary>
        /// FontSize stays a string and is never parsed here, so a handler must convert it and cope
        /// with values that are not numbers.
        /// </summary>
        public string FontName { get { return _fontName; } set { _fontName = value; } }
        public string FontSize { get { return _fontSize; } set { _fontSize = value; } }
        public bool BoldClick { get { return _boldClick; } set { _boldClick = value; } }
        public bool ItalicClick { get { return _italicClick; } set { _italicClick = value; } }
        public bool UnderClick { get { return _underClick; } set { _underClick = value; } }
        public bool FontColorClick { get { return _fontColorClick; } set { _fontColorClick = value; } }
        public bool LeftClick { get { return _leftClick; } set { _leftClick = value; } }
        public bool CenterClick { get { return _centerClick; } set { _centerClick = value; } }
        public bool RightClick { get { return _rightClick; } set { _rightClick = value; } }
        public bool FillClick { get { return _fillClick; } set { _fillClick = value; } }
        /// <summary>
        /// RalsalioCardClick and RalsalioImageClick do not share their field names, _ralsalioCard
        /// and _ralsalioImage.
        /// </summary>
        public bool RalsalioCardClick { get { return _ralsalioCard; } set { _ralsalioCard = value; } }
        public bool RalsalioImageClick { get { return _ralsalioImage; } set { _ralsalioImage = value; } }
        public bool ImageClick { get { return _imageClick; } set { _imageClick = value; } }
        /// <summary>
        /// RemoveClick is backed by _removeButton, not by a field named after the property.
        /// </summary>
        public bool RemoveClick { get { return _removeButton; } set { _removeButton = value; } }
        public bool RemoveImageClick { get { return _removeImageButton; } set { _removeImageButton = value; } }
        public bool HyperlinkClick { get { return _hyperlinkClick; } set { _hyperlinkClick = value; } }
        public string ImageRemove { get { return _imageRemove; } set { _imageRemove = value; } }
        public string CardRemove { get { return _cardRemove; } set { _cardRemove = value; } }
    }
}
