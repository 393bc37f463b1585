/*
 * Drives ReorderableList and DynamicReorderableList through mouse events, key presses and frames,
 * then checks their rows, selection and item sources. The Create helper wires each callback it
 * passes to plain collections: selection changes go to m_Selections, reorders go to m_Reorders,
 * and adds and removes go straight into the item list, so each test asserts on those after clicks,
 * keys or a drag. Drag sends a mouse-down, then stepped mouse-moves each followed by a frame, then
 * a mouse-up, and the dynamic tests reuse it. Rows reads back the label text bound into each live
 * row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Opsive.Shared.Editor.UIElements;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Opsive.Shared.Editor.Tests
{
    public class ReorderableListTests : EditorTest
    {
        /// <summary>
        /// Twenty items, more than a 200-pixel-high list shows at once, so the scrolling test has
        /// rows to rebind. The drag tests read this list back to see where the list moved an item.
        /// </summary>
        private readonly List<string> m_Items = Enumerable.Range(0, 20).Select(i => "Item " + i).ToList();
        /// <summary>
        /// Every index passed to the selection callback, in order, including -1 when the selection
        /// is cleared.
        /// </summary>
        private readonly List<int> m_Selections = new List<int>();
        /// <summary>
        /// One (from, to) pair per reorder callback. A refused drop adds nothing, which the
        /// canReorder test relies on.
        /// </summary>
        private readonly List<(int, int)> m_Reorders = new List<(int, int)>();

        /// <summary>
        /// The lambdas capture the items argument, so after Refresh with another source the bind,
        /// add and remove callbacks still read and change this first list. The list is shown 300
        /// pixels wide at the given height, and two frames pass before it is returned so tests can
        /// read ListItems at once.
        /// </summary>
        private ReorderableList Create(IList<string> items, float height = 200)
        {
            var list = new ReorderableList((System.Collections.IList)items, (c, i) => c.Add(new Label()), (c, i) => ((Label)c.ElementAt(0)).text = items[i],
                header => header.Add(new Label("Header")), m_Selections.Add, () => items.Add("Added"), i => items.RemoveAt(i), (from, to) => m_Reorders.Add((from, to)));
            Show(list, 300, height);
            Frames(2);
            return list;
        }

        /// <summary>
        /// Reads the Label that the make callback put first in each row's contents, so the result
        /// follows ListItems order and covers only bound rows.
        /// </summary>
        private static List<string> Rows(ReorderableList list) { return list.ListItems.Select(row => ((Label)row.ItemContents.ElementAt(0)).text).ToList(); }

        /// <summary>Drags the handle down in steps with a frame after each move, as a user's mouse would, then releases it.</summary>
        internal static void Drag(VisualElement handle, float distance, int steps = 4, Action moved = null)
        {
            // Starts from the handle's centre in world space. With the defaults, a distance of 40
            // moves 10 pixels per step over 4 steps. The moved callback runs after each step's
            // frame so a caller can sample state mid-drag, as the drop-bar test does.
            var position = handle.worldBound.center;
            handle.SendEvent(MouseDownEvent.GetPooled(position));
            for (int i = 0; i < steps; ++i) {
                position.y += distance / steps;
                handle.SendEvent(MouseMoveEvent.GetPooled(position));
                Frames();
                moved?.Invoke();
            }
            handle.SendEvent(MouseUpEvent.GetPooled(position));
            Frames(2);
        }

        [Fact]
        public void RowsAreBoundForTheVisibleRangeAndScrollingRebindsThem()
        {
            var list = Create(m_Items);
            var visible = Rows(list);
            // Only the rows in view are bound, between 5 and 12 at this height, holding the first
            // items in order.
            Assert.InRange(visible.Count, 5, 12);
            Assert.Equal(m_Items.Take(visible.Count), visible);

            // Setting the scroller to 100 and running a frame must make Item 5 the top row,
            // rebound into the first row element.
            list.ScrollView.verticalScroller.value = 100;
            Frames();
            Assert.Equal(5, list.TopIndex);
            Assert.Equal("Item 5", Rows(list)[0]);
        }

        [Fact]
        public void AddAndRemoveButtonsCallBackAndRefresh()
        {
            var items = new List<string> { "A", "B", "C" };
            var list = Create(items);
            // The add callback appends "Added", and the rows must show it after a frame.
            EditorHost.Click(list.AddButton);
            Frames();
            Assert.Equal(new[] { "A", "B", "C", "Added" }, Rows(list));

            // Row 2 (C) is selected and then removed. The selection moves to index 1, so the
            // callback sees 2 and then 1.
            EditorHost.Click(list.ListItems[2]);
            EditorHost.Click(list.RemoveButton);
            Frames();
            Assert.Equal(new[] { "A", "B", "Added" }, Rows(list));
            Assert.Equal(1, list.SelectedIndex);
            Assert.Equal(new[] { 2, 1 }, m_Selections);
        }

        [Fact]
        public void AddingToAnEmptyListShowsTheNewRow()
        {
            var items = new List<string>();
            var list = Create(items);
            // The empty notice is found by its text. It is shown while no rows exist and hidden
            // once one is added.
            var notice = list.Query<Label>().ToList().First(l => l.text == "The list is empty.");
            Assert.Equal(DisplayStyle.Flex, notice.style.display.value);
            Assert.Empty(list.ListItems);

            EditorHost.Click(list.AddButton);
            Frames(2);
            Assert.Equal(new[] { "Added" }, Rows(list));
            Assert.Equal(DisplayStyle.None, notice.style.display.value);
        }

        [Fact]
        public void RowsReturnedToThePoolAreReused()
        {
            var items = new List<string> { "A", "B", "C" };
            var list = Create(items);
            var rows = list.ListItems.ToList();

            // Refreshing to an empty source and back must hand out the same row elements again.
            // Sorting both sides by hash code compares them as sets of instances, whatever order
            // they come back in.
            list.Refresh(new List<string>());
            list.Refresh(items);
            Frames(2);
            Assert.Equal(rows.OrderBy(r => r.GetHashCode()), list.ListItems.OrderBy(r => r.GetHashCode()));
            Assert.Equal(items, Rows(list));
        }

        [Fact]
        public void ClicksAndArrowKeysSelectAndHeaderClickDeselects()
        {
            var list = Create(m_Items);
            // With this flag set, a click on the header clears the selection.
            list.DeselectOnHeaderClick = true;
            EditorHost.Click(list.ListItems[1]);
            // Each key goes to row 1, yet the expected selection moves on from the current one: 1,
            // 2, 3, then back to 2.
            Key(list.ListItems[1], KeyCode.DownArrow);
            Key(list.ListItems[1], KeyCode.DownArrow);
            Key(list.ListItems[1], KeyCode.UpArrow);
            Assert.Equal(2, list.SelectedIndex);
            Assert.Contains("list-item-selected-light", list.ListItems[2].GetClasses());

            // The final -1 in m_Selections comes from this header click.
            EditorHost.Click(list.Q("header"));
            Assert.Equal(-1, list.SelectedIndex);
            Assert.Equal(new[] { 1, 2, 3, 2, -1 }, m_Selections);
        }

        [Fact]
        public void ANewSourceClearsTheSelection()
        {
            var list = Create(m_Items);
            EditorHost.Click(list.ListItems[3]);
            // A new source resets the selection to -1.
            list.Refresh(new List<string> { "X" });
            Frames();

            Assert.Equal(-1, list.SelectedIndex);
        }

        [Fact]
        public void DraggingTheKnobReordersTheSourceAndSelectsTheMovedRow()
        {
            var list = Create(m_Items);
            // A 40-pixel knob drag from row 0 must produce exactly one reorder from 0 to a later
            // index. It must also move Item 0 there in m_Items, select it there, and rebind the
            // visible rows to the new order.
            Drag(list.ListItems[0].Q("knob"), 40);

            var (from, to) = Assert.Single(m_Reorders);
            Assert.Equal(0, from);
            Assert.True(to > 0);
            Assert.Equal("Item 0", m_Items[to]);
            Assert.Equal(to, list.SelectedIndex);
            Assert.Equal(m_Items.Take(list.ListItems.Count), Rows(list));
        }

        [Fact]
        public void DraggingPastTheLastRowDropsIntoTheLastSlotWithAndWithoutTheKnob()
        {
            // Runs once dragging by the knob and once by the whole row, each time with a fresh
            // five-item list and an emptied m_Reorders.
            foreach (var knob in new[] { true, false }) {
                var items = new List<string> { "A", "B", "C", "D", "E" };
                m_Reorders.Clear();
                var list = Create(items);
                list.ShowReorderKnob = knob;
                // Bottom edge of the last row, read before the drag; the drop bar's top is checked
                // against it.
                var rowsEnd = list.ListItems.Last().layout.yMax;
                float? barTop = null;
                // A 300-pixel drag overshoots all five rows. The bar's top is sampled after each
                // step, and the sample is null whenever DropBar is null.
                Drag(knob ? list.ListItems[0].Q("knob") : list.ListItems[0], 300, 4, () => barTop = list.DropBar?.style.top.value.value);

                // With the knob no DropBar exists, so the sample stays null. Without the knob, the
                // last sample puts the bar 4 pixels above the bottom of the rows. Either way A
                // lands in the last slot as the pair (0, 4).
                Assert.Equal(knob ? (float?)null : rowsEnd - 4, barTop);
                Assert.Equal(new[] { "B", "C", "D", "E", "A" }, items);
                Assert.Equal((0, 4), Assert.Single(m_Reorders));
            }
        }

        [Fact]
        public void WithoutReorderingTheSourceOnlyTheCallbackRuns()
        {
            var list = Create(m_Items);
            // Turns off the list's own move of the item, so only the reorder callback records the
            // drag.
            list.ReorderItemSource = false;
            Drag(list.ListItems[0].Q("knob"), 40);

            Assert.Single(m_Reorders);
            Assert.Equal("Item 0", m_Items[0]);
        }

        [Fact]
        public void WithoutTheKnobTheWholeRowDragsAndTheDropBarShowsTheTarget()
        {
            var list = Create(m_Items);
            list.ShowReorderKnob = false;
            // Hiding the knob removes it from the rows, so the row itself takes the mouse events.
            Assert.Null(list.ListItems[0].Q("knob"));
            var row = list.ListItems[0];
            var position = row.worldBound.center;
            // Events are sent by hand so the drop bar can be checked before the mouse-up. The
            // second move runs without a frame after it.
            row.SendEvent(MouseDownEvent.GetPooled(position));
            position.y += 30;
            row.SendEvent(MouseMoveEvent.GetPooled(position));
            Frames();
            position.y += 10;
            row.SendEvent(MouseMoveEvent.GetPooled(position));

            // The bar is shown while dragging and hidden as soon as the mouse is released.
            Assert.Equal(DisplayStyle.Flex, list.DropBar.style.display.value);
            row.SendEvent(MouseUpEvent.GetPooled(position));
            Assert.Equal(DisplayStyle.None, list.DropBar.style.display.value);
            Assert.Single(m_Reorders);
        }

        [Fact]
        public void CanReorderRefusesAndGroupsMoveTogether()
        {
            var list = Create(m_Items);
            // Each assignment replaces the whole callback set, so this refusal no longer applies
            // to the later drags.
            list.ReorderCallbacks = new ReorderableListReorderCallbacks(canReorder: (from, to) => false);
            Drag(list.ListItems[0].Q("knob"), 40);
            // A refused drop calls no reorder callback and leaves the source alone.
            Assert.Empty(m_Reorders);
            Assert.Equal("Item 0", m_Items[0]);

            // A group count of 1 makes the dragged item carry the one after it, so Item 1 must
            // still sit right after Item 0.
            list.ReorderCallbacks = new ReorderableListReorderCallbacks(getGroupCount: index => 1);
            Drag(list.ListItems[0].Q("knob"), 60);
            Assert.Single(m_Reorders);
            Assert.True(m_Items.IndexOf("Item 0") > 0);
            Assert.Equal(m_Items.IndexOf("Item 0") + 1, m_Items.IndexOf("Item 1"));

            // A group whose size depends on the dragged item moves together as well.
            var items = new List<string> { "H1", "c1", "X", "Y", "Z", "W" };
            list.Refresh(items);
            Frames(2);
            // The group count is read for the dragged index: H1 brings c1 along, and a 50-pixel
            // drag puts the pair after Y.
            list.ReorderCallbacks = new ReorderableListReorderCallbacks(getGroupCount: index => items[index] == "H1" ? 1 : 0);
            Drag(list.ListItems[0].Q("knob"), 50);
            Assert.Equal(new[] { "X", "Y", "H1", "c1", "Z", "W" }, items);
        }
    }

    public class DynamicReorderableListTests : EditorTest
    {
        /// <summary>
        /// Item whose Height the size callback turns into a block of that many pixels.
        /// </summary>
        public class Entry
        {
            public int Height;
            public Entry(int height) { Height = height; }
        }

        [Fact]
        public void RowHeightsAreMeasuredAndStayWithTheirItems()
        {
            var items = new List<Entry> { new Entry(20), new Entry(30), new Entry(40) };
            // The last callback adds a block of the item's height to a row, and the row's style
            // height is expected to match it.
            var list = new DynamicReorderableList(null, null, items, (c, i) => c.Add(new Label()), (c, i) => ((Label)c.ElementAt(0)).text = items[i].Height.ToString(),
                null, null, () => items.Add(new Entry(50)), i => items.RemoveAt(i), null, (i, element) => {
                    var block = new VisualElement();
                    block.style.height = items[i].Height;
                    element.Add(block);
                });
            Show(list, 300, 400);
            Frames(3);
            // Reads each row's measured style height in row order.
            Func<float[]> heights = () => list.ListItems.Select(row => row.style.height.value.value).ToArray();
            Assert.Equal(new float[] { 20, 30, 40 }, heights());

            // Removing the first item shifts the heights up with their items. The added Entry(50)
            // then gets its own 50-pixel row.
            EditorHost.Click(list.ListItems[0]);
            EditorHost.Click(list.RemoveButton);
            Frames(3);
            Assert.Equal(new float[] { 30, 40 }, heights());

            EditorHost.Click(list.AddButton);
            Frames(3);
            Assert.Equal(new float[] { 30, 40, 50 }, heights());
        }

        [Fact]
        public void AGroupDropAndANewSourceKeepTheRowsStackedByTheirMeasuredHeights()
        {
            var items = new List<int> { 4, 5, 1, 2 };
            // Block heights are value × 18, so 4, 5, 1, 2 give 72, 90, 18 and 36 pixels. A group
            // count of 1 for the value 4 makes 4 and 5 move as a pair.
            var list = new DynamicReorderableList(null, null, items, (c, i) => c.Add(new Label()), (c, i) => { }, null, null, null, null, (from, to) => { }, (i, element) => {
                var block = new VisualElement();
                block.style.height = items[i] * 18;
                element.Add(block);
            });
            list.ReorderCallbacks = new ReorderableListReorderCallbacks(getGroupCount: index => items[index] == 4 ? 1 : 0);
            Show(list, 300, 600);
            Frames(3);
            Func<float[]> tops = () => list.ListItems.Select(row => row.layout.y).ToArray();

            // Dropping the pair after 1 and 2 gives heights 18, 36, 72, 90, so the tops are 0, 18,
            // 18 + 36 = 54 and 54 + 72 = 126.
            ReorderableListTests.Drag(list.ListItems[0].Q("knob"), 120);
            Assert.Equal(new[] { 1, 2, 4, 5 }, items);
            Assert.Equal(new float[] { 0, 18, 54, 126 }, tops());

            // The lambdas capture the items variable, not the list, so after this reassignment
            // they read the new source. Heights 54, 18, 36, 18, 90 give tops 0, 54, 72, 108, 126.
            items = new List<int> { 3, 1, 2, 1, 5 };
            list.ItemsSource = items;
            Frames(3);
            Assert.Equal(new float[] { 0, 54, 72, 108, 126 }, tops());
        }

        [Fact]
        public void FieldsAreDrawnToMeasureRowsWithoutASizeCallback()
        {
            var items = new List<Node> { new Node(), new Node() };
            // No size callback is given, so row heights come from the list drawing each Node's
            // fields. Each row must end up taller than 18 pixels.
            var list = new DynamicReorderableList(null, null, items, (c, i) => c.Add(new Label()), (c, i) => { }, null, null, null, null, null, null);
            Show(list, 300, 600);
            Frames(3);

            Assert.All(list.ListItems, row => Assert.True(row.style.height.value.value > 18));
        }
    }
}
