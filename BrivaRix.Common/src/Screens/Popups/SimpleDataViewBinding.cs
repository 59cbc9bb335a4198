/*
 * Binds typed list data to scroll items. A base binding maps one data type to one scene item type
 * and remembers which data each item shows. A derived binding adds web images fetched through a
 * cached layer, and a simple list model serves an IList as a one-column table. The cached layer
 * requests images by index; each one is downloaded, decoded to a size taken from the first created
 * item and handed back, and then the affected rows are invalidated through the model so items
 * redraw. Subclasses supply item creation, data binding and the image URI.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.MVC;
using Evtero.SceneV2.Widgets;
using Slots.Common;
using Slots.Common.Utils;

namespace BrivaRix.Common.Screens.Popups
{
	public abstract class SimpleDataViewBinding<TSceneItem, TData> : DataViewBinding where TSceneItem : ScrollSceneItem
	{
		/// <summary>
		/// Holds the last data bound to each item; a reused item's entry is overwritten, and
		/// Dispose clears the map.
		/// </summary>
		protected Dictionary<TSceneItem, TData> Map = new Dictionary<TSceneItem, TData>();

		public AbstractModel Model { get; set; }

		/// <summary>
		/// Every row gets a fixed height of 40 with width 0, whatever the index or type.
		/// </summary>
		public override Size SizeHint(Index index, System.Type dataType)
		{
			return new Size(0, 40);
		}

		/// <summary>
		/// Only TData rows get an item type; any other data type gives null.
		/// </summary>
		protected override System.Type DataTypeToItemType(System.Type type, Index index)
		{
			if (type == typeof(TData))
				return typeof (TSceneItem);
			return null;
		}

		protected override IScrollItem CreateItemByType(System.Type type)
		{
			var result = CreateSceneItem();
			result.Initialize();
			return result;
		}



		/// <summary>
		/// Stores the index's model so cache callbacks can invalidate it later; when several models
		/// are bound, the last one wins.
		/// </summary>
		protected override void SetDataInternal(IScrollItem so, Index index, object dataObject, int role)
		{
			Model = index.Model;

			var sceneItem = (TSceneItem) so;
			var data = (TData) dataObject;
			Map[sceneItem] = data;
			SetDataOverride(sceneItem, data, index);
		}

		protected abstract void SetDataOverride(TSceneItem sceneItem, TData data, Index index);

		protected abstract TSceneItem CreateSceneItem();

		public override void Dispose()
		{
			Map.Clear();
			base.Dispose();
		}

	}


	public abstract class SimpleDataViewBindingWithWebImage<TSceneItem, TData> : SimpleDataViewBinding<TSceneItem, TData>, IDataConsumer
		where TSceneItem : ScrollSceneItem, IWebImageInfoProvider
	{
		bool _isCacheReady;
		Size? _imageSize;

		protected Size ImageSize { get { return _imageSize.Value; } }
		CachedLayer ImageCache;
		protected Slots.Common.Cache.CacheManager _cachedStreamManager;


		/// <summary>
		/// Builds the image cache for the given columns and rows on screen and subscribes to its
		/// three events.
		/// </summary>
		protected SimpleDataViewBindingWithWebImage(SlotsGame game, int rowOnScreen, int columns)
		{
			ImageCache = new CachedLayer(game.Platform, new RollingPageCreator(columns, rowOnScreen), this, 50);
			_cachedStreamManager = Static.Get<Slots.Common.Cache.CacheManager>();
			ImageCache.RequestData += CachedLayerOnRequestData;
			ImageCache.DataChanged += CachedLayerOnDataChanged;
			ImageCache.CacheFlushed += HandleCacheFlushed;
		}

		/// <summary>
		/// A flush invalidates from row 0 so visible items ask for images again; nothing happens if
		/// no row has been bound yet.
		/// </summary>
		void HandleCacheFlushed()
		{
			if (Model != null)
				Model.Invalidate(0);
		}

		/// <summary>
		/// Invalidates just the changed index, and only for the two list model types; other models
		/// get no refresh.
		/// </summary>
		void CachedLayerOnDataChanged(Index index)
		{
			if (index.Model is SimpleListModel<TData>)
				((SimpleListModel<TData>) index.Model).Invalidate(index);
			if (index.Model is WrapSimpleListModel<TData>)
				((WrapSimpleListModel<TData>) index.Model).Invalidate(index);
		}

		/// <summary>
		/// Downloads images one at a time in index order, skipping rows outside the model and
		/// stopping early on cancellation. End is called after the loop in either case.
		/// </summary>
		private async void CachedLayerOnRequestData(TransferContext<Evtero.Graphics.Image> transferContext)
		{
			var tf = new System.Threading.Tasks.TaskFactory(new Slots.Common.Utils.LimitedConcurrencyLevelTaskScheduler(3));
			foreach (var index in transferContext.Indices)
			{
				if (transferContext.CancellationToken.IsCancellationRequested)
					break;

				if (index.Row >= 0 && index.Row < index.Model.RowsCount)
					await TransferImage(index, transferContext);
			}
			transferContext.End();
		}

		/// <summary>
		/// A null data row is skipped, and a cancelled request transfers nothing. The image is
		/// disposed when the using block ends, whether or not it was transferred.
		/// </summary>
		private async System.Threading.Tasks.Task TransferImage(Index idx, TransferContext<Evtero.Graphics.Image> transferContext)
		{
			var dataObj = idx.Model.Data(idx);
			if (dataObj == null)
				return;
			var data = (TData)dataObj;

			var uri = GetUri(data);

			var token = transferContext.CancellationToken;

			if (token.IsCancellationRequested)
				return;

			using (var img = await DownloadImage(uri, token))
			{
				if (!token.IsCancellationRequested)
					transferContext.Transfer(img, idx);
			}
		}

		protected abstract string GetUri(TData model);


		/// <summary>
		/// Lets async mode start serving images and invalidates the model so items fetch them.
		/// </summary>
		public void Ready()
		{
			_isCacheReady = true;
			if (Model != null)
				Model.Invalidate(0);
		}

		/// <summary>
		/// In async mode this returns null until Ready is called; otherwise it reads the cache
		/// directly.
		/// </summary>
		protected Evtero.Graphics.SpriteFrameSheet GetWebImage(Index idx)
		{
			if (!_isCacheReady && IsAsync)
				return null;
			return ImageCache.GetData(idx);
		}

		public bool IsAsync { get; set; }

		/// <summary>
		/// Any failure, including cancellation after the response arrives, returns null instead of
		/// throwing.
		/// </summary>
		private async System.Threading.Tasks.Task<Evtero.Graphics.Image> DownloadImage(
			string uri, System.Threading.CancellationToken cancellationToken)
		{
			try
			{
				var client = new Slots.Common.HttpClientFactory().Create(_cachedStreamManager.HttpMessageHandler);
				using (var stream =
					await client
					.GetStreamAsync(uri).ConfigureAwait (false))
				{

				if (stream == null)
					return null;

				cancellationToken.ThrowIfCancellationRequested();

				var imgProvider = Static.Game.Platform.ContentProviderFactory.GetImageProvider();
				Evtero.Graphics.Image result = null;
				try
				{
					// Rounds the target size up to an even number: 127 becomes 128&~1 = 128, and
					// 128 stays 128 because 129&~1 = 128.
					result = imgProvider.Decode(stream, new Evtero.Graphics.ImageOption
					{
						OutHeight = (ImageSize.Height + 2 - 1)&~1,
						OutWidth = (ImageSize.Width + 2 - 1)&~1,
						Scale = true
					});
				}
				catch {}

				// If the scaled decode failed, a seekable stream is rewound and decoded at native
				// size; a non-seekable stream yields null.
				if (result == null && stream.CanSeek)
				{
					stream.Seek(0, System.IO.SeekOrigin.Begin);
					result = imgProvider.Decode(stream, new Evtero.Graphics.ImageOption
					{
						Scale = false
					});
				}
				return result;
				}
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// The first created item fixes ImageSize for the whole binding, capped at 128 per side, so
		/// 200x90 becomes 128x90. ImageSize cannot be used until this has run.
		/// </summary>
		protected override IScrollItem CreateItemByType(System.Type type)
		{
			var result = base.CreateItemByType(type);

			if (!_imageSize.HasValue)
			{
				var imageSize = ((IWebImageInfoProvider) result).ImageSize;
				_imageSize = new Size(System.Math.Min(imageSize.Width, 128),
					System.Math.Min(imageSize.Height, 128));
			}

			return result;
		}

		public override void Dispose()
		{
			ImageCache.Dispose();
			base.Dispose();
		}

		/// <summary>
		/// Applies the same row bounds check used when requesting data.
		/// </summary>
		public bool NeedData(Index index)
		{
			return index.Row >= 0 && index.Row < index.Model.RowsCount;
		}

		public void Reset()
		{
			ImageCache.FlushCache();
		}
	}



	/// <summary>
	/// Keeps the caller's list reference, so Update and DoRemoveRows act on that list directly.
	/// </summary>
	public class SimpleListModel<T>  : AbstractTableModel, IEnumerable<T>
	{
		private IList<T> _dataList;

		public SimpleListModel(IList<T> dataList)
		{
			_dataList = dataList;
		}

		public void Update(IList<T> data)
		{
			_dataList = data;
			Invalidate(0);
		}

		/// <summary>
		/// Reads the live count, so changes made to the list show up here without an update.
		/// </summary>
		public override int RowsCount { get { return _dataList.Count; } }
		public override int ColumnsCount { get { return 1;  } }

		/// <summary>
		/// Removes at the same position count times because later items shift down: startRow 2 with
		/// count 3 removes original rows 2, 3 and 4.
		/// </summary>
		protected override bool DoRemoveRows(int startRow, int count)
		{
			for (int i = 0; i < count; i++)
				_dataList.RemoveAt(startRow);
			return true;
		}

		/// <summary>
		/// Only column 0 and in-range rows are valid; anything else throws.
		/// </summary>
		public override object Data(Index index)
		{
			if (index.Column != 0)
				throw new System.InvalidOperationException("Simple list model works as table with single layer and single column");
			if (index.Row < 0 || index.Row >= _dataList.Count)
				throw new System.InvalidOperationException (string.Format ("Row index={0}, _dataList.Count={1}",index.Row,_dataList.Count));
			return _dataList[index.Row];
		}

		/// <summary>
		/// Uses IndexOf, so duplicate data returns its first row; absent data gives null.
		/// </summary>
		public Index GetIndexByData(T data)
		{
			var row = _dataList.IndexOf(data);
			if (row >= 0)
				return new Index(this, row, 0);

			return null;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _dataList.GetEnumerator();
		}

		/// <summary>
		/// Reports a change to a single cell by passing the index as both start and end.
		/// </summary>
		public void Invalidate(Index index)
		{
			OnDataChanged(index, index, 0);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
