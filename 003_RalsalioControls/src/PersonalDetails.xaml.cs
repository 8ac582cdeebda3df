using Ralsalio.Card;
using Ralsalio.Card.Items;
using NLog;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Ralsalio.Controls
{
  /// <summary>
  /// Interaction logic for PersonalDetails.xaml
  /// </summary>
  public partial class PersonalDetails : CardDetails
  {
    /// <summary>
    /// Holds the logo column's pixel width as captured on Loaded, so Lockdown can restore it after
    /// shrinking the column to 0.
    /// </summary>
    private double? SavedLogoWidth = null;

    public PersonalDetails()
    {
      InitializeComponent();
    }


    //********************************************************************************
    // data binding functions

    #region data binding functions

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      // saving starting size of logo  to be returned to if control is shrunk
      SavedLogoWidth = LogoColumn.Width.Value;

      // Lockdown must run after SavedLogoWidth is set. While the saved width is null it leaves the
      // logo column untouched.
      Lockdown();

      AddArray();
    }

    // calculates the specific top margin of the object based on its index, links index higher than 6 till give it a default position
    private Thickness LabelMargin(int i)
    {
      int Gap = 0;

      switch (i)
      {
        case 1:
          Gap = 4;
          break;

        case 2:
          Gap = 32;
          break;

        case 3:
          Gap = 60;
          break;

        case 4:
          Gap = 88;
          break;

        case 5:
          Gap = 116;
          break;

        case 6:
          Gap = 144;
          break;

      }// end switch

      // Each history row's label sits 28 px below the one before: Gap = 4 + 28 × (i − 1), so i = 3
      // gives 60. This spacing matches the 28 px row height used elsewhere on the card. An index
      // outside 1 to 6 keeps Gap at 0 and puts the label at the top, over the first row.
      return new Thickness(20, Gap, 6, 0);

    }// end LabelMargin

    // calculates the specific top margin of the object based on its index, links index higher than 6 till give it a default position
    private Thickness TextBoxMargin(int i, string type)
    {
      int Gap = 0;

      switch (i)
      {
        case 1:
          Gap = 6;
          break;

        case 2:
          Gap = 34;
          break;

        case 3:
          Gap = 62;
          break;

        case 4:
          Gap = 90;
          break;

        case 5:
          Gap = 118;
          break;

        case 6:
          Gap = 146;
          break;

      }// end switch

      // Text boxes use the same 28 px step as LabelMargin but start 2 px lower (6 + 28 × (i − 1),
      // so i = 3 gives 62). This centres the 23 px box against the 29 px label. An index outside 1
      // to 6 gives a top of 0.
      switch (type)
      {
        case "1":  // account for standard labal textbox in education, school, etc.
          return new Thickness(0, Gap, 5, 0);

        case "2":  // account for offset label textbox in education, school, etc.
          return new Thickness(20, Gap, 5, 0);

        // Any type other than "1" or "2" drops the row offset as well and returns an all-zero
        // margin.
        default:
          return new Thickness(0, 0, 0, 0); ;

      }// end switch

    }// end TextBoxMargin

    // adds a history item's period label and description text box to grid
    private void AddLabelAndTextBox(Grid grid, Ralsalio.Card.Items.History item, int i)
    {
      // creates label to hold the item's period
      Label label = new Label();

      // sets label's content to the item's from - to period
      label.Content = (item.From + " - " + item.To);
      // The history grids define no rows, so every label and text box lands in row 0. The top
      // margin is the only thing that separates the entries vertically.
      label.Margin = LabelMargin(i);
      label.Height = 29;
      label.VerticalAlignment = VerticalAlignment.Top;

      // assignes a grid column to the label
      Grid.SetColumn(label, 1);

      // creates text box to hold the item's description
      TextBox textBox = new TextBox();

      // sets text box's value to the item's description
      textBox.Text = item.Description;
      textBox.Margin = TextBoxMargin(i, "1");
      textBox.Height = 23;
      textBox.VerticalAlignment = VerticalAlignment.Top;
      textBox.IsReadOnly = true;
      textBox.IsReadOnlyCaretVisible = true;
      textBox.Background = null;

      // assignes a grid column to the textbox
      Grid.SetColumn(textBox, 2);
      // Spanning columns 2 and 3 lets the description fill the star column plus the Auto column of
      // the history grid.
      Grid.SetColumnSpan(textBox, 2);

      grid.Children.Add(label);
      grid.Children.Add(textBox);

      label = null;
      textBox = null;

    }// end AddLabelAndTextBox

    // adds a list box holding the list's entries to grid
    private void AddListBox(IList<string> lists, Grid grid)
    {
      int i = 0;

      // creates list box to hold the list's entries
      ListBox listBox = new ListBox();

      foreach (string item in lists)
      {
        i = i + 1;

        // creates label to holder list objects' descriptions
        Label label = new Label();

        // sets label's name to list item's description
        label.Content = item;
        label.Height = 23;
        label.VerticalAlignment = VerticalAlignment.Center;
        listBox.Items.Add(label);

        label = null;
      }

      // margins used to theme the list box to fit the card view controlled panel
      listBox.Margin = new Thickness(20, 6, 5, 0);
      listBox.VerticalAlignment = VerticalAlignment.Top;

      // assing grid columns to control panel controls
      Grid.SetColumn(listBox, 1);
      // The list box holds one label per entry and is the only child placed in column 1 of the
      // list grid. Column 0 stays as a 20 px indent.
      grid.Children.Add(listBox);

      listBox = null;

    }// end AddListBox

    // adds array's listed objects to control
    private void AddArray()
    {
      // DataContext must already be a card view model holding a Personal whose lists are all
      // non-null, because every Count below is read without a check.
      Personal card = (this.DataContext as CardViewModel)?.Card as Personal;

      // Indices start at 1 within each section, so every history grid is laid out independently of
      // the others.
      if (card.Education.Count > 0)
      {
        int i = 0;

        foreach (Ralsalio.Card.Items.History item in card.Education)
        {
          i = i + 1;

          AddLabelAndTextBox(EducationGrid, item, i);
        }
      }
      else
      {
        // A section with no entries hides its whole expander rather than showing an empty one.
        Education.Visibility = Visibility.Collapsed;
      }

      if (card.School.Count > 0)
      {
        int i = 0;

        foreach(Ralsalio.Card.Items.History item in card.School)
        {
          i = i + 1;

          AddLabelAndTextBox(SchoolGrid, item, i);
        }
      }
      else
      {
        School.Visibility = Visibility.Collapsed;
      }

      if (card.College.Count > 0)
      {
        int i = 0;

        foreach (Ralsalio.Card.Items.History item in card.College)
        {
          i = i + 1;

          AddLabelAndTextBox(CollegeGrid, item, i);
        }
      }
      else
      {
        College.Visibility = Visibility.Collapsed;
      }

      if (card.Employers.Count > 0)
      {
        int i = 0;

        foreach (Ralsalio.Card.Items.History item in card.Employers)
        {
          i = i + 1;

          AddLabelAndTextBox(EmployersGrid, item, i);
        }
      }
      else
      {
        Employers.Visibility = Visibility.Collapsed;
      }

      if (card.Interests.Count > 0)
      {
        AddListBox(card.Interests, InterestsGrid);
      }
      else
      {
        InterestsExpander.Visibility = Visibility.Collapsed;
      }

      if (card.Activities.Count > 0)
      {
        AddListBox(card.Activities, ActivitiesGrid);
      }
      else
      {
        ActivitiesExpander.Visibility = Visibility.Collapsed;
      }

      if (card.Sports.Count > 0)
      {
        AddListBox(card.Sports, SportsGrid);
      }
      else
      {
        SportsExpander.Visibility = Visibility.Collapsed;
      }

      if (card.Teams.Count > 0)
      {
        AddListBox(card.Teams, TeamsGrid);
      }
      else
      {
        TeamsExpander.Visibility = Visibility.Collapsed;
      }

      if (card.Athletes.Count > 0)
      {
        AddListBox(card.Athletes, AthletesGrid);
      }
      else
      {
        AthletesExpander.Visibility = Visibility.Collapsed;
      }

      if (card.Music.Count > 0)
      {
        AddListBox(card.Music, MusicGrid);
      }
      else
      {
        MusicExpander.Visibility = Visibility.Collapsed;
      }

      if (card.Books.Count > 0)
      {
        AddListBox(card.Books, BooksGrid);
      }
      else
      {
        BooksExpander.Visibility = Visibility.Collapsed;
      }

      if (card.Movies.Count > 0)
      {
        AddListBox(card.Movies, MoviesGrid);
      }
      else
      {
        MoviesExpander.Visibility = Visibility.Collapsed;
      }

      if (card.Television.Count > 0)
      {
        AddListBox(card.Television, TelevisionGrid);
      }
      else
      {
        TelevisionExpander.Visibility = Visibility.Collapsed;
      }

      if (card.Games.Count > 0)
      {
        AddListBox(card.Games, GamesGrid);
      }
      else
      {
        GamesExpander.Visibility = Visibility.Collapsed;
      }

    }// end AddArray

    // sets the prerequisite actions based on the control's behavior
    protected override void Lockdown()
    {
      // sets the visability of items in the phone number grid based on the phone numbers
      foreach (FrameworkElement item in PhoneNumbersGrid.Children)
      {
        // Only children tagged with a BindingMeta are shown or hidden. Labels, buttons and
        // expanders without one keep their XAML visibility.
        if (item.Tag is BindingMeta)
        {
          // sets visbility of control to collapsed if there is no phone number in it
          if ((item.Tag as BindingMeta).StringValue != "")
          {
            item.Visibility = Visibility.Visible;
          }
          else
          {
            item.Visibility = Visibility.Collapsed;
          }
        }
      }

      // checks to see if the startup size of logo column has been saved, the control is the "base" panel
      if (SavedLogoWidth != null)
      {
        // checks to see if width of the controls grid is smaller than the min accepatble width for the control
        if (DetailsGrid.ActualWidth < IdealMinWidth)
        {
          // sets logo column to 0 for more space in window expanded to fit entire control/panel
          LogoColumn.Width = new GridLength(0);
        }
        else
        {
          // sets logo column back to startup size
          LogoColumn.Width = new GridLength((double)SavedLogoWidth);
        }
      }

    }// end Lockdown

    #endregion

  }// end class PersonalDetails
}// end namespace Ralsalio.Controls
