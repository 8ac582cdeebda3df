using System;
using System.Collections.Generic;
using System.IO;

namespace Ralsalio.Plus
{
    /// <summary>
    /// What Plus opens for the arguments it is started with.
    /// </summary>
    public enum StartWindow
    {
        Gallery,
        Search,
        Directory,
        CardFile,
        Card
    }

    /// <summary>
    /// Reads the arguments of a start, the first one and those a later launch hands over (the other
    /// parts start Plus with them): none opens the gallery, "Search" the search window, "Directory"
    /// the business directory, a card file (Env.FileExtension) its card, and anything else is a
    /// card's short code. Holds no WPF type.
    /// </summary>
    public static class StartArguments
    {
        public static StartWindow Window(IList<string> Args)
        {
            if (Args == null || Args.Count == 0 || String.IsNullOrWhiteSpace(Args[0]))
                return StartWindow.Gallery;

            if (Args[0] == "Search")
                return StartWindow.Search;

            if (Args[0] == "Directory")
                return StartWindow.Directory;

            if (String.Equals(Path.GetExtension(Args[0]), "." + Env.FileExtension, StringComparison.OrdinalIgnoreCase))
                return StartWindow.CardFile;

            return StartWindow.Card;
        }
    }
}
