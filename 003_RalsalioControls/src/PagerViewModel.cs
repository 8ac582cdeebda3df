/*
 * Splits a flat collection into fixed-size pages and exposes the page being shown, a one-based
 * position summary and commands to step back and forward. Subclasses fill the pager by calling
 * Setup with the whole result set. Setup resets to the first page, rebuilds Pages and PageCount,
 * then raises change notices so bound views reread Pages and CurrentPage. PageIndex has a private
 * setter, so only Setup and the two commands move it, and each move also refreshes CurrentPage and
 * NavigationSummary. A PageSize of zero or less turns paging off and puts the whole source into a
 * single page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using MvvmFoundation.Wpf;

namespace Ralsalio.Controls
{
	public class PagerViewModel : BaseViewModel
		{
		#region Fields
		
		/// <summary>
		/// One collection per page, in source order; null until Setup runs.
		/// </summary>
		private IList<ObservableCollection<object>> mPages;
		private Int32 mPageIndex;
		private Int32 mPageSize;
		/// <summary>
		/// Set by Setup only when PageSize is positive.
		/// </summary>
		private Int32 mPageCount;
		private RelayCommand mPreviousPageCommand;
		private RelayCommand mNextPageCommand;
		
		#endregion Fields
		
		#region Properties
		
		public IList<ObservableCollection<Object>> Pages
			{
			get
				{
				return mPages;
				}
			private set
				{
				if (value != mPages)
					{
					mPages = value;
					RaisePropertyChanged("Pages");
					}
				}
			}
		
		/// <summary>
		/// Yields null instead of throwing when Setup has not run or the index lies past the last
		/// page; for example, an empty source gives zero pages while the index is 0.
		/// </summary>
		public ObservableCollection<Object> CurrentPage
			{
			get
				{
				if (Pages == null)
					return null;
					
				if (PageIndex >= Pages.Count)
					return null;
				
				return Pages [PageIndex];
				}
		}
		
		public Int32 PageIndex
			{
			get
				{
				return mPageIndex;
				}
			private set
				{
				if (value != mPageIndex)
					{
					mPageIndex = value;
					RaisePropertyChanged("PageIndex");
					RaisePropertyChanged("CurrentPage");
					RaisePropertyChanged("NavigationSummary");
					}
				}
			}
			
		public Int32 PageSize
			{
			get
				{
				return mPageSize;
				}
			set
				{
				if (value != mPageSize)
					{
					mPageSize = value;
					RaisePropertyChanged("PageSize");
					}
				}
			}

		public Int32 PageCount
			{
			get
				{
				return mPageCount;
				}
			set
				{
				if (value != mPageCount)
					{
					mPageCount = value;
					RaisePropertyChanged("PageCount");
					RaisePropertyChanged("NavigationSummary");
					}
				}
			}
			
		public String NavigationSummary
			{
			get
				{
				// With no pages the summary says so; otherwise the zero-based index is shown
				// one-based, e.g. index 2 of 5 pages reads "Page 3 of 5".
				if (PageCount == 0)
					return "No Results";
					
				return "Page " + (PageIndex + 1) + " of " + PageCount;
				}
			}

		#endregion Properties
		
		#region Commands

		/// <summary>
		/// Created on first read so bindings keep one instance; it is enabled only while an earlier
		/// page exists, and the action re-checks that bound before stepping back.
		/// </summary>
		public System.Windows.Input.ICommand PreviousPageCommand
			{
			get
				{
				if (mPreviousPageCommand == null)
					{
					mPreviousPageCommand = new RelayCommand(
						() =>
							{
							if (PageIndex > 0)
								{
								PageIndex --;
								}
							},
						(() => PageIndex > 0));
					}
					
				return mPreviousPageCommand;
				}
			}
		
		/// <summary>
		/// Enabled only while Pages holds a page after the current one; the action itself bounds
		/// the step by PageCount.
		/// </summary>
		public System.Windows.Input.ICommand NextPageCommand
			{
			get
				{
				if (mNextPageCommand == null)
					{
					mNextPageCommand = new RelayCommand(
						() =>
							{
							if (PageIndex < PageCount - 1)
								{
								PageIndex ++;
								}
							},
						(() => Pages != null && PageIndex < Pages.Count - 1));
					}
					
				return mNextPageCommand;
				}
			}

		#endregion
		
		#region Construction
		
		/// <summary>
		/// Only stores the size; nothing is paged until a subclass calls Setup.
		/// </summary>
		public PagerViewModel (Int32 PageSize)
			{
			this.PageSize = PageSize;
			}
			
		#endregion Construction
		
		#region Operations
		
		protected void Setup (ObservableCollection<object> Source)
			{
			try
				{
				// Reset before rebuilding so CurrentPage does not index past a shorter new list.
				PageIndex = 0;
				
				Pages = new List<ObservableCollection<object>>();
				
				if (PageSize <= 0)
					{
					Pages.Add(Source);
					}
				else
					{
					// Rounds up. Integer division counts the full pages, and the comparison
					// against the exact quotient adds one for a partial page: 13 items at size 6
					// give 2, then 2 < 2.17, so there are 3 pages.
					PageCount = Source.Count / PageSize;
					
					if (PageCount < (Double) Source.Count / (Double) PageSize)
						PageCount ++;
						
					for (Int32 I = 0; I < PageCount; I ++)
						{
						Int32 Start = I * PageSize;
						Int32 End = Start + PageSize;
						
						// Clamps the last page to the source length, e.g. the third page of 13
						// items at size 6 runs from 12 to 13.
						if (End >= Source.Count)
							End = Source.Count;
						
						ObservableCollection<Object> Targets = new ObservableCollection<object>();
						
						for (Int32 J = Start; J < End; J ++)
							{
							Targets.Add(Source [J]);
							}
						
						Pages.Add(Targets);
						}
					}
				}
			finally
				{
				// Raised in finally so views refresh even if the build stops part way; CurrentPage
				// needs its own notice because PageIndex may already have been 0 and so raised
				// nothing.
				RaisePropertyChanged("Pages");
				RaisePropertyChanged("CurrentPage");
				}
			}

		#endregion Operations
		}
	}
