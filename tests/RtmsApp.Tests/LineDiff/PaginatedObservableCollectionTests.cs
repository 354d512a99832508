/*
 * Checks that PaginatedObservableCollection shows one page of its DataSet at a time. The cases
 * show pages of ten items, numbered from 1. The collection watches the DataSet for additions and
 * removals, and it keeps CurrentPage within the pages that exist.
 */
using System.Collections.ObjectModel;
using System.Linq;
using RtmsApp.Tools;
using Xunit;

namespace RtmsApp.Tests.LineDiff
{
    public class PaginatedObservableCollectionTests
    {
        [Fact]
        public void ChangePageToShowItem_ShowsThePageHoldingIt()
        {
            var paged = new PaginatedObservableCollection<int>();
            paged.DataSet = new ObservableCollection<int>(Enumerable.Range(0, 23));

            // With 23 items in pages of ten there are three pages, and item 21 falls on the third,
            // which holds 20 to 22.
            paged.ChangePageToShowItem(21);

            Assert.Equal(3, paged.PageCount);
            Assert.Equal(3, paged.CurrentPage);
            Assert.Equal(new[] { 20, 21, 22 }, paged.ToArray());
        }

        [Fact]
        public void Page_FollowsTheDataSetAndStaysInRange()
        {
            var data = new ObservableCollection<int>(Enumerable.Range(0, 12));
            var paged = new PaginatedObservableCollection<int> { DataSet = data };

            paged.CurrentPage = 5;
            // Asking for page 5 of a two-page set gives the last page.
            Assert.Equal(2, paged.CurrentPage);
            Assert.Equal(new[] { 10, 11 }, paged.ToArray());

            data.Add(12);
            // An item added to the source shows up on the current page without the page being set
            // again.
            Assert.Equal(new[] { 10, 11, 12 }, paged.ToArray());

            data.RemoveAt(0);
            data.RemoveAt(0);
            data.RemoveAt(0);
            // After three removals nine items remain, which fit on one page, so the current page
            // falls back to 1.
            Assert.Equal(1, paged.CurrentPage);
            Assert.Equal(10, paged.Count);

            paged.DataSet = null;
            // A null DataSet leaves the view empty but still counts one page.
            Assert.Empty(paged);
            Assert.Equal(1, paged.PageCount);
        }
    }
}
