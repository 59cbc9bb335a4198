/*
 * Shows a model's cells as a grid of fixed-width columns and equal-height rows, giving items only
 * to the rows in view. Layout runs from UpdateSelf or Draw whenever something marked the view
 * dirty or the scroll offset moved. It returns items whose rows left the view to the binding, asks
 * the binding for items of newly visible cells, and keeps them in _items keyed by index. Touches
 * reach OnHookTouch through a hook child: a vertical drag past the threshold feeds the scroll
 * behaviour, and otherwise a release inside the view is turned into a cell index and raised as
 * IndexTouchUp.
 */
using System;
using System.Collections.Generic;
using Evtero.Events;
using Evtero.Input;
using Evtero.MVC;
using Evtero.Scene;
using Index = Evtero.MVC.Index;

namespace Evtero.SceneV2.Widgets
{
    /// <summary>
    /// A vertical list of a model's cells inside the view's size. Only the rows in view have
    /// items (made and reused by the binding); a drag scrolls them and a tap on a cell raises
    /// IndexTouchUp. Shared by reference counting: the last Release disposes it.
    /// </summary>
    public class TableView : SceneObject
    {
        // A drag longer than this (in points) scrolls instead of pressing.
        private const float ScrollThreshold = 10f;

        private readonly DataViewBinding _binding;
        private readonly SceneObject _content;
        private readonly TouchHook _touchHook;
        /// <summary>
        /// Items now shown, keyed by cell index; each item's views are children of _content for as
        /// long as the item is held here.
        /// </summary>
        private readonly Dictionary<Index, IScrollItem> _items = new Dictionary<Index, IScrollItem>();
        private AbstractModel _dataModel;
        private ScrollBehavior _scrollBehaviour;
        /// <summary>
        /// The offset the last Layout placed items for; when the current offset differs, the next
        /// update or draw lays out again.
        /// </summary>
        private Vector2D _laidOutOffset;
        /// <summary>
        /// The previous touch of the current gesture, so Move and Up get the step since the last
        /// event rather than since the press.
        /// </summary>
        private Touch _lastTouch;
        /// <summary>
        /// Starts true so the first update lays out even before any model or size change.
        /// </summary>
        private bool _dirty = true;
        /// <summary>
        /// Starts at zero, so a Release with no matching AddReference disposes at once (--0 is -1,
        /// which is &lt;= 0).
        /// </summary>
        private int _references;

        /// <summary>
        /// Set by a press on the hook and cleared on up or cancel; moves and ups arriving without a
        /// press are ignored.
        /// </summary>
        private bool _touched;
        /// <summary>
        /// Set once a drag passes ScrollThreshold; while set, no IndexTouchUp is raised and hook
        /// events are accepted.
        /// </summary>
        private bool _scrolling;

        public event Action<Index> IndexTouchUp;

        /// <summary>
        /// Catches touches above the items, so a drag that starts on an item still scrolls.
        /// </summary>
        private class TouchHook : SceneObject
        {
            private readonly TableView _owner;

            public TouchHook(TableView owner)
                : base(owner.Game, null)
            {
                _owner = owner;
                IsTouchable = true;
                DrawOrder = int.MaxValue;
            }

            protected override void OnTouch(AbstractTouchEvent e)
            {
                _owner.OnHookTouch(e);
            }
        }

        public TableView(Game game, DataViewBinding binding)
            : base(game, null)
        {
            _binding = binding;
            DefaultColumnWidth = 100;
            DefaultRowHeight = 40;
            _content = new SceneObject(game, null);
            AddChild(_content);
            // The hook is added after _content, so it is the later of the two children.
            _touchHook = new TouchHook(this);
            AddChild(_touchHook);
            // Going through the property also marks the view dirty.
            ScrollBehaviour = new BounceableScrollBehavior(FramePulse);
        }

        public int DefaultColumnWidth { get; set; }

        public int DefaultRowHeight { get; set; }

        public ResizeMode DefaultRowResizeMode { get; set; }

        public FixedScrollBar VerticalBar { get; set; }

        public ScrollBehavior ScrollBehaviour
        {
            get { return _scrollBehaviour; }
            set
            {
                _scrollBehaviour = value;
                _dirty = true;
            }
        }

        public AbstractModel DataModel
        {
            get { return _dataModel; }
            set
            {
                // Unsubscribe first, so changes to the old model no longer reach this view;
                // ClearItems then returns every item built for the old model's indexes. Assigning
                // the same model again still clears and rebuilds.
                if (_dataModel != null)
                {
                    _dataModel.DataChanged -= OnDataChanged;
                }
                ClearItems();
                _dataModel = value;
                if (_dataModel != null)
                {
                    _dataModel.DataChanged += OnDataChanged;
                }
                _dirty = true;
            }
        }

        /// <summary>
        /// How far the content is scrolled.
        /// </summary>
        public Vector2D ContentOffset
        {
            // Zero when there is no scroll behaviour, so layout then shows the top rows.
            get { return _scrollBehaviour != null ? _scrollBehaviour.Offset : Vector2D.Zero; }
        }

        /// <summary>
        /// Where a cell lies in the content (before scrolling).
        /// </summary>
        public Rectangle VisualRect(Index index)
        {
            // Ignores scrolling. With width 100 and height 40, row 3 column 1 gives (100, 120,
            // 100, 40).
            int height = RowHeight();
            return new Rectangle(index.Column * DefaultColumnWidth, index.Row * height, DefaultColumnWidth, height);
        }

        public void AddReference()
        {
            _references++;
        }

        /// <summary>
        /// Drops a reference; the last one disposes the view.
        /// </summary>
        public new void Release()
        {
            // A call through a SceneObject reference reaches the base Release, not this one,
            // because this method hides it with new.
            if (--_references <= 0)
            {
                Dispose();
            }
        }

        private int RowHeight()
        {
            // Every row gets one height. The fallback is clamped to at least 1 so the divisions in
            // Layout and RaiseIndexTouchUp never divide by zero.
            if (DefaultRowResizeMode == ResizeMode.Manual || _dataModel == null || _dataModel.RowsCount == 0)
            {
                return System.Math.Max(1, DefaultRowHeight);
            }
            var first = new Index(_dataModel, 0, 0);
            var data = _dataModel.Data(first);
            // The hint is taken for cell (0,0) only, passing the type of its data, or object when
            // the data is null. A non-positive hint height falls back, so a hint of 0 with
            // DefaultRowHeight 0 gives 1.
            var hint = _binding.SizeHint(first, data != null ? data.GetType() : typeof(object));
            return hint.Height > 0 ? hint.Height : System.Math.Max(1, DefaultRowHeight);
        }

        private void OnDataChanged(Index from, Index to, int role)
        {
            if (from == null)
            {
                // The whole model: items are made again, as rows may have come or gone.
                ClearItems();
            }
            else
            {
                // Walks the inclusive rectangle, so from (2,0) to (3,1) visits four cells. Only
                // cells with a live item get SetData; others get their data when their item is
                // made.
                for (int row = from.Row; row <= to.Row; row++)
                {
                    for (int column = from.Column; column <= to.Column; column++)
                    {
                        IScrollItem item;
                        var index = new Index(_dataModel, row, column);
                        if (_items.TryGetValue(index, out item))
                        {
                            _binding.SetData(item, index, role);
                        }
                    }
                }
            }
            // Either way, the next update or draw lays out again.
            _dirty = true;
        }

        protected override void UpdateSelf(GameTime time)
        {
            if (_dirty || ContentOffset != _laidOutOffset)
            {
                Layout();
            }
        }

        public override void Draw(GameTime time, Graphics.SpriteBatchManager manager)
        {
            // Checked here as well as in UpdateSelf, so a change made between update and draw is
            // placed before drawing.
            if (_dirty || ContentOffset != _laidOutOffset)
            {
                Layout();
            }
            base.Draw(time, manager);
        }

        /// <summary>
        /// Gives the rows in view their items and places them; items of rows out of view go back
        /// to the binding.
        /// </summary>
        private void Layout()
        {
            // Cleared first, so changes raised during layout mark the view dirty again.
            _dirty = false;
            // Sized even without a model, so the hook still covers the whole view.
            _touchHook.Model.Size = Model.Size;
            if (_dataModel == null)
            {
                return;
            }
            int rowHeight = RowHeight();
            int rows = _dataModel.RowsCount;
            int columns = System.Math.Max(1, _dataModel.ColumnsCount);
            if (_scrollBehaviour != null)
            {
                // Content size is columns × width by rows × height; e.g. 2 columns of 100 and 25
                // rows of 40 give 200x1000.
                _scrollBehaviour.SetParams(Model.Size, new Size(columns * DefaultColumnWidth, rows * rowHeight));
            }
            // For 25 rows of 40 in a 300-high view: 1000 − 300 = 700; zero when everything fits.
            float maxOffset = System.Math.Max(0, rows * rowHeight - Model.Size.Height);
            _laidOutOffset = ContentOffset;
            float offset = _laidOutOffset.Y;
            // With offset 130 and height 40, firstRow is floor(3.25) = 3. lastRow is floor(430 /
            // 40) = 10, so the partly shown bottom row counts. With zero rows lastRow is −1, the
            // loop below runs no rows, and every item is freed.
            int firstRow = System.Math.Max(0, (int)System.Math.Floor(offset / rowHeight));
            int lastRow = System.Math.Min(rows - 1, (int)System.Math.Floor((offset + Model.Size.Height) / rowHeight));

            // The keys are copied because FreeItem removes entries while this loop walks them.
            foreach (var index in new List<Index>(_items.Keys))
            {
                if (index.Row < firstRow || index.Row > lastRow || index.Row >= rows)
                {
                    FreeItem(index);
                }
            }
            for (int row = firstRow; row <= lastRow; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    var index = new Index(_dataModel, row, column);
                    IScrollItem item;
                    if (!_items.TryGetValue(index, out item))
                    {
                        item = _binding.GetItem(index);
                        // A cell with no item stays empty and is asked for again on the next
                        // layout.
                        if (item == null)
                        {
                            continue;
                        }
                        _items[index] = item;
                        foreach (var view in item.Views)
                        {
                            // Views join _content only when the item is new; kept items are just
                            // moved below.
                            _content.AddChild(view);
                        }
                    }
                    // View coordinates are the content position minus the offset: row 5 at offset
                    // 130 is placed at 200 − 130 = 70.
                    var position = new Vector2D(column * DefaultColumnWidth - _laidOutOffset.X, row * rowHeight - offset);
                    foreach (var view in item.Views)
                    {
                        view.Model.Position = position;
                    }
                }
            }
            if (VerticalBar != null)
            {
                // The bar gets the scrolled fraction, e.g. offset 350 of 700 gives 0.5, or 0 when
                // the content fits.
                VerticalBar.SetPosition(maxOffset > 0 ? offset / maxOffset : 0, Model.Size.Height);
            }
        }

        private void FreeItem(Index index)
        {
            // The index must be held; the dictionary indexer throws otherwise. Views leave
            // _content before the binding gets the item back.
            var item = _items[index];
            _items.Remove(index);
            foreach (var view in item.Views)
            {
                _content.RemoveChild(view);
            }
            _binding.FreeItem(item);
        }

        private void ClearItems()
        {
            foreach (var index in new List<Index>(_items.Keys))
            {
                FreeItem(index);
            }
        }

        private void OnHookTouch(AbstractTouchEvent e)
        {
            // A press starts a new gesture and resets scrolling. It returns without accepting, so
            // the press is not accepted here.
            if (e is TouchEvent)
            {
                _touched = true;
                _scrolling = false;
                _lastTouch = e.Touch;
                if (_scrollBehaviour != null)
                {
                    _scrollBehaviour.Down(Position(e.Touch));
                }
                return;
            }
            if (!_touched)
            {
                return;
            }
            var move = e as MoveEvent;
            if (move != null)
            {
                // Only the vertical distance between the event's Touch and MoveTouch counts: 12
                // points scrolls, while a purely horizontal drag never does.
                if (!_scrolling && System.Math.Abs(move.MoveTouch.Location.Y - move.Touch.Location.Y) >= ScrollThreshold)
                {
                    _scrolling = true;
                    // Items under the finger get a release far away, so a pressed button lets go
                    // without clicking.
                    var away = new Touch(new Point(int.MinValue, int.MinValue), move.MoveTouch.Time);
                    _content.SendEvent(new MoveEvent(move.Touch, away));
                    _content.SendEvent(new UpEvent(move.Touch, away));
                }
                if (_scrolling && _scrollBehaviour != null)
                {
                    // Deltas are since the previous event: moves at y = 100 then y = 94 give −6,
                    // together with their time gap.
                    _scrollBehaviour.Move(Position(move.MoveTouch), move.MoveTouch.Location.X - _lastTouch.Location.X,
                        move.MoveTouch.Location.Y - _lastTouch.Location.Y, move.MoveTouch.Time - _lastTouch.Time, false);
                }
                _lastTouch = move.MoveTouch;
            }
            else if (e is UpEvent || e is CancelTouchEvent)
            {
                _touched = false;
                var up = e as UpEvent;
                // A cancel has no up touch, so the last move is used, giving zero deltas.
                var last = up != null ? up.UpTouch : _lastTouch;
                if (_scrollBehaviour != null)
                {
                    _scrollBehaviour.Up(Position(last), last.Location.X - _lastTouch.Location.X,
                        last.Location.Y - _lastTouch.Location.Y, last.Time - _lastTouch.Time);
                }
                // A tap is raised only when the gesture never scrolled and the release lies inside
                // the view.
                if (up != null && !_scrolling && IsInPoint(up.UpTouch.Location))
                {
                    RaiseIndexTouchUp(up.UpTouch);
                }
                _scrolling = false;
            }
            // After an up, _scrolling is already false, so the release itself is not accepted
            // here.
            if (_scrolling)
            {
                e.Accept();
            }
        }

        private static Vector2D Position(Touch touch)
        {
            return new Vector2D(touch.Location.X, touch.Location.Y);
        }

        private void RaiseIndexTouchUp(Touch touch)
        {
            var handler = IndexTouchUp;
            if (handler == null || _dataModel == null)
            {
                return;
            }
            var local = TransformWorldToLocal(new Vector2D(touch.Location.X, touch.Location.Y));
            // Only the vertical offset is added; columns ignore horizontal scrolling. Local y 70
            // at offset 130 with height 40 gives floor(5) = 5. Cells outside the model are
            // dropped.
            int row = (int)System.Math.Floor((local.Y + ContentOffset.Y) / RowHeight());
            int column = (int)System.Math.Floor(local.X / System.Math.Max(1, DefaultColumnWidth));
            if (row >= 0 && row < _dataModel.RowsCount && column >= 0 && column < System.Math.Max(1, _dataModel.ColumnsCount))
            {
                handler(new Index(_dataModel, row, column));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stops model notifications and hands every item back to the binding before the
                // base disposes.
                if (_dataModel != null)
                {
                    _dataModel.DataChanged -= OnDataChanged;
                }
                ClearItems();
            }
            base.Dispose(disposing);
        }
    }
}
