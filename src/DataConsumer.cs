using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Internal;
using PropertyManager = SysaVo.WinForms.Internal.PropertyManager;

namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// Represents the base data consumer providing a mechanism to consume data.
	/// </summary>
	public abstract class DataConsumer : IRequireStringAmbient, IAssignDataProvider, IDataFieldContainer, IPersistable, IUpdateableConsumer, IPropertyManagerContainer
	{
		#region Fields
		private object dataSource;
		private ListChangedEventHandler dataChangedHandler;
		private ConsumerState flags;
		private IStringAmbient ambient;
		private IDataProvider dataProvider;
		private DataFieldCollection dataFields;
		private MonitoredCollection<IDataTransformer> dataTransformers;
		private IEnumerable transformResults;
		private IDataAnalysisTransformer dataAnalysisTransformer;

        private PropertyManager manager;
        private static readonly String[] manMembers = new String[] { "DataFields", "Transformers" };
        #endregion

        #region Constructs

        /// <summary>
        /// Initializes a new instance of the DataConsumer class.
        /// </summary>
        public DataConsumer()
        {
            this.manager = new PropertyManager(DataConsumer.manMembers, new int[0]);
			dataChangedHandler = OnDataChanged;
		}
		#endregion Constructs

		#region Abstract Members
		/// <summary>
		/// Reads the data from the data provider.
		/// </summary>
		protected abstract void OnReadData();

		/// <summary>
		/// Gets the control whose binding context is used to resolve the data source.
		/// </summary>
		protected abstract Control BindingControl { get; }

		/// <summary>
		/// Gets the data member of the data source.
		/// </summary>
		protected abstract string DataMember { get; }

		/// <summary>
		/// Called when the data changes.
		/// </summary>
		/// <param name="sender">The source of the change.</param>
		/// <param name="e">The change details.</param>
		protected abstract void OnDataChanged(object sender, ListChangedEventArgs e);
		#endregion Abstract Members

		#region Methods
        void IRequireStringAmbient.SetAmbient(IStringAmbient ambient)
		{
			this.ambient = ambient;

			// The ambient is forwarded to an existing provider as well, because a provider created
			// before the ambient arrived would otherwise never receive it.
			if (dataProvider != null)
				Assign(dataProvider as IRequireStringAmbient, ambient);
		}

		private void RemoveDataProviderChangedHandler()
		{
			if (dataProvider is IObservableDataProvider observer)
				observer.DataChanged -= dataChangedHandler;
		}
		
		private void AddDataProviderChangedHandler()
		{
			if (dataProvider is IObservableDataProvider observer)
				observer.DataChanged += dataChangedHandler;
		}
		
		private void ReadArchive(IPersistReader reader)
		{
			// This marks the consumer as Working for the duration of a load. Read clears the flag
			// once the collections have been rewired.
			flags |= ConsumerState.Working2;
		}

		private void Read(IPersistReader reader)
		{
			#region Archive
			// A deserialized collection is re-parented to this consumer, since it may have been
			// created without one.
			if (dataFields != null)
				dataFields.Container = this;
			#endregion Archive

			if (dataTransformers != null)
			{
				// Transformers created by deserialization have no change handler yet, so the
				// handler is attached to each of them here.
				foreach (IDataTransformer transformer in dataTransformers)
				{
					transformer.DataChanged -= dataChangedHandler;
					transformer.DataChanged += dataChangedHandler;
				}

				InitializeTransformerChildren();
			}
			// The analysis transformer is looked up again in the loaded list, as a change to the list does.
			dataAnalysisTransformer = null;
			if (dataTransformers != null)
				OnTransformersChanged(dataTransformers, new ListChangedEventArgs(ListChangedType.Reset, -1));
			
			flags &= ~ConsumerState.Working2;
        }

		private void InitializeTransformerChildren()
		{
			// The handler is removed first, so calling this again for the same collection keeps
			// one subscription.
			dataTransformers.CollectionChanged -= new ListChangedEventHandler(OnTransformersChanged);
			dataTransformers.CollectionChanged += new ListChangedEventHandler(OnTransformersChanged);
		}
		
		/// <summary>
		/// Gets the ambient.
		/// </summary>
		/// <value>
		/// The ambient which implements the IStringAmbient interface.
		/// </value>
		protected IStringAmbient Ambient
		{
			get { return ambient; }
		}
		
		/// <summary>
		/// Establish assignment logic
		/// </summary>
		private static void Assign(IRequireStringAmbient target, IStringAmbient ambient)
		{
			if (target != null)
				target.SetAmbient(ambient);
		}
		
		/// <summary>
		/// Begins the operation of batching a set of changes.
		/// </summary>
		protected virtual void BeginUpdate()
		{
		}

		/// <summary>
		/// Ends the operation of batching a set of changes.
		/// </summary>
		protected virtual void EndUpdate()
		{
		}

		/// <summary>
		/// Uses the DataSource to determine the appropriate data provider.
		/// </summary>
		protected void CreateProviderFromDataSource()
		{
			DataProvider = CreateProviderFromDataSource(dataSource);
		}

		/// <summary>
		/// Ensures DataProvider is initialized from DataSource.
		/// </summary>
		/// <remarks>
		/// If DataProvider is set, then EnsureDataProvider will do nothing.
		/// </remarks>
		protected void EnsureDataProvider()
		{
			if (dataProvider == null)
				DataProvider = CreateProviderFromDataSource(dataSource);
		}
		
		/// <summary>
		/// Creates a data provider from a given data source.
		/// </summary>
		/// <param name="dataSource">
		/// The specified data source.
		/// </param>
		/// <returns>
		/// An <see cref="IDataProvider"/> representing the specified data source.
		/// </returns>
		protected virtual IDataProvider CreateProviderFromDataSource(object dataSource)
		{
			// Provider resolution is first match wins, so the order of these checks decides which
			// provider a source gets. A null source yields no provider, and every caller then
			// treats the consumer as having no data.
			if (dataSource == null)
				return null;

			if (dataSource is IDataProvider)
				return (IDataProvider)dataSource;
			
			var type = dataSource.GetType();
			// The interface is looked up by name, so this assembly needs no compile-time reference
			// to System.Linq.
			var queryable = type.GetInterface("System.Linq.IQueryable");
			if (queryable != null)
			{
				// The queryable provider lives in a sibling assembly. Its name is built from this
				// assembly's name by dropping the suffix, keeping everything up to and including
				// the last dot, then appending "QueryableProvider" and the suffix again.
				// Assembly.Load throws if that assembly cannot be found.
				var name = Assembly.GetExecutingAssembly().GetName();
				name.Name = name.Name.Replace(DocumentSuffix.Suffix, "");
				name.Name = name.Name.Substring(0, name.Name.LastIndexOf('.') + 1) + "QueryableProvider" + DocumentSuffix.Suffix;
				var assembly = Assembly.Load(name);
				return assembly.CreateInstance(typeof(DataConsumer).Namespace + Type.Delimiter + "QueryableProvider", false, System.Reflection.BindingFlags.CreateInstance, null, new object[] { dataSource }, System.Globalization.CultureInfo.CurrentCulture, null) as IDataProvider;
			}
			// LINQ to Objects iterator types live under System.Linq.Enumerable. They are matched
			// by name here so they get an ObjectProvider before the later checks can route them
			// elsewhere.
			if (type.FullName.StartsWith("System.Linq.Enumerable"))
				return new ObjectProvider((IEnumerable)dataSource);
			if (dataSource is IDataGroup group)
				return new DataGroupProvider(group);
			if (dataSource is IDbDataAdapter adapter)
				return (adapter is SqlDataAdapter) ? SqlServerDataProvider.CreateFromDataSource(adapter) : DbDataAdapterProvider.CreateFromDataSource(adapter);
			if (dataSource is DataSet ds)
			{
				// A DataSet with no DataMember binds to its first table. With a DataMember, or
				// with no tables, it falls through to the binding-context and IListSource checks.
				if (string.IsNullOrEmpty(DataMember) && ds.Tables.Count > 0)
					return new DataTableProvider(ds.Tables[0]);
			}
			// The binding context runs before the raw list checks, so when a BindingControl
			// exists, tables, views and lists that the context can resolve are wrapped by their
			// binding manager.
			if (BindingControl != null)
			{
				var bindingManager = GetBindingManager(dataSource);
				if (bindingManager != null)
					return new BindingManagerProvider(bindingManager);
			}
			// A DataTable is an IListSource too: it is taken before, for its own provider.
			if (dataSource is DataTable dataTable)
				return new DataTableProvider(dataTable);
			if (dataSource is IListSource list)
				return new ListSourceProvider(list, DataMember);
			if (dataSource is IDataReader dataReader)
				return new DataReaderProvider(dataReader);
			if (dataSource is DataView dataView)
				return new DataViewProvider(dataView);
			// IEnumerable is the catch-all and must stay last; otherwise it would claim tables,
			// views and lists ahead of their dedicated providers.
			if (dataSource is IEnumerable enumerable)
				return new ObjectProvider(enumerable);

			return null;
		}

		private BindingManagerBase GetBindingManager(object dataSource)
		{
			BindingContext context = BindingControl.BindingContext;

			if (context == null || dataSource == null)
				return null;

			// BindingContext creates and caches a manager for each source and member pair, so
			// repeated calls for the same pair return the same manager.
			return context[dataSource, DataMember];
		}

		/// <summary>
		/// Gets the data provider created from the data source.
		/// </summary>
		protected IDataProvider DataProvider
		{
			get
			{
				// The provider is resolved lazily on first read. It stays null, and is re-tried on
				// every access, while the source maps to nothing.
				if (dataProvider == null)
					CreateProviderFromDataSource();

				return dataProvider;
			}
			private set
			{
				// Detaching runs before the field is replaced, so the handler comes off the old
				// provider. Otherwise a discarded provider would keep raising change notifications
				// into this consumer.
				RemoveDataProviderChangedHandler();
				dataProvider = value;
				// Cached transform results belong to the old provider and are cleared so that
				// GetItemCount and GetItemByIndex cannot read stale data.
				transformResults = null;

				Assign(dataProvider as IRequireStringAmbient, ambient);
				
				AddDataProviderChangedHandler();
			}
		}
		
		IDataProvider IAssignDataProvider.DataProvider
		{
			set { DataProvider = value; }
		}

		void IDataFieldContainer.InvalidateData(ListChangedEventArgs changed)
		{ OnDataChanged(this, changed); }

		/// <summary>
		/// Gets a value indicating whether the data consumer is working with data.
		/// </summary>
		/// <value>
		/// True if consumer is working with data, False otherwise.
		/// </value>
		protected bool Working
		{
			get { return (flags & ConsumerState.Working2) != 0; }
		}

		/// <summary>
		/// Gets a value indicating whether an error occurred while reading data.
		/// </summary>
		/// <returns>true if there were errors while reading data; else false.</returns>
		protected bool Error
		{
			get { return (flags & ConsumerState.Failed) != 0; }
		}

		/// <summary>
		/// Gets the list of data fields.
		/// </summary>
		/// <returns>List of data fields.</returns>
		protected DataFieldCollection GetDataFields()
		{ return GetDataFields(false); }

		/// <summary>
		/// Gets the list of data fields.
		/// </summary>
		/// <param name="createNew">
		/// If true, create a new collection of DataFields; false otherwise.
		/// </param>
		/// <returns>List of data fields.</returns>
		protected DataFieldCollection GetDataFields(bool createNew)
		{
			if (DataProvider == null)
				return null;

			ItemProperties schema = DataProvider.GetItemProperties();
			DataFieldCollection fields = DataFields;

			// When fields are already configured, only their descriptors are refreshed against the
			// current schema. A field with a value delegate ignores the schema entirely, and a
			// field whose path is not found gets null descriptors.
			if (fields.Count != 0)
			{
				foreach (DataField df in fields)
				{
					if (df.GetValueDelegate != null)
					{
						df.PropertyDescriptors = new PropertyDescriptor[] { new DataField.DataFieldPropertyDescriptor(df.GetValueDelegate, df.ID, df.Type) };
						continue;
					}

					PropertyDescriptor pd = schema.Find(df.DataPath, true);

					df.PropertyDescriptors = (pd == null) ? null : new PropertyDescriptor[] { pd };
				}
			}
			else
			{
				// With createNew, an empty configured collection is left untouched and a separate
				// collection is filled from the schema and returned instead.
				if (createNew)
					fields = new DataFieldCollection();

				fields.FillFromSchema(schema);
			}

			// Transformers run in collection order, each one seeing the fields as left by the one
			// before it.
			if (dataTransformers != null)
				foreach (IDataTransformer t in dataTransformers)
					t.TransformDataFields(fields, DataProvider);

			return fields;
		}

		/// <summary>
		/// Gets the property source.
		/// </summary>
		/// <param name="dataFields">
		/// The data fields.
		/// </param>
		/// <returns>
		/// An <see cref="IEnumerable"/> with the property source.
		/// </returns>
		protected IEnumerable GetItems(DataFieldCollection dataFields)
		{
			// The chained result is cached in transformResults, and GetItemCount and
			// GetItemByIndex read that cache. Those two methods therefore only see data after
			// GetItems has run.
			transformResults = DataProvider;
			if (dataTransformers != null)
				foreach (IDataTransformer transformer in dataTransformers)
					transformResults = transformer.TransformItems(dataFields, transformResults);
			return transformResults;
		}

		/// <summary>
		/// Gets a consecutive range of items from the data.
		/// </summary>
		/// <param name="startIndex">
		/// The zero-based starting index of the item range.
		/// </param>
		/// <param name="count">
		/// The number of items to retrieve.
		/// </param>
		/// <param name="getOnlyLeaves">
		/// True to get only leaves from each item; False otherwise.
		/// </param>
		/// <returns>
		/// An <see cref="System.Collections.IEnumerable"/> representing the specified item range.
		/// </returns>
		/// <exception cref="System.ArgumentException">
		/// When startIndex or count is less than 0.
		/// </exception>
		protected IEnumerable GetItemRange(int startIndex, int count, bool getOnlyLeaves)
		{
			if (startIndex < 0)
				throw new ArgumentException("Item startIndex cannot be less than 0.");

			if (count < 0)
				throw new ArgumentException("Item range count cannot be less than 0.");

			IEnumerable result = DataProvider;
			
			// Without transformers, a random-access provider is copied into a list for the
			// requested window. For example, a start of 5 and a count of 10 against 12 items
			// yields items 5 to 11. Any other provider is returned whole, and the range is
			// ignored.
			if (dataTransformers == null || dataTransformers.Count == 0)
			{
				IRandomAccessDataProvider provider = result as IRandomAccessDataProvider;

				if (provider != null)
				{
					List<object> items = new List<object>();

					// The sum can overflow for very large counts. A negative max would give an
					// empty range.
					int max = startIndex + count;
					max = Math.Min(max, provider.Count);

					for (int i = startIndex; i < max; i++)
						items.Add(provider[i]);

					result = items;
				}
			}
			else
			{
				// Each transformer receives the requested range together with the previous
				// transformer's output, in collection order.
				foreach (IDataTransformer transformer in dataTransformers)
					result = transformer.TransformItemRange(startIndex, count, result, getOnlyLeaves);
			}

			return result;
		}

		/// <summary>
		/// Gets number of items in the data.
		/// </summary>
		protected int GetItemCount()
		{
			var provider = transformResults as IIndexableEnumerable;
			if (provider != null)
				return provider.Count;

			// -1 means the count is unknown. This is returned before GetItems has run, or when the
			// transformed result is not indexable.
			return -1;
		}
		
		/// <summary>
		/// Gets item in the data.
		/// </summary>
		protected object GetItemByIndex(int rowIndex, int columnIndex)
		{
			var data = transformResults as IIndexableEnumerable;
			if (data == null)
				return null;

			var result = data[rowIndex];
			var columnar = result as IColumnarDataGroup;
			
			// On a pivoted group, the column index wraps by the pivot count. For example, column 7
			// with a PivotCount of 3 reads data at 1. Math.Max keeps the index from going negative
			// for negative column indexes.
			if (columnar != null && columnar.IsPivoted)
				return columnar.GetData(Math.Max(columnIndex % columnar.PivotCount, 0));

			return result;
		}
		#endregion Methods

		#region Properties
		/// <summary>
		/// Gets or sets the source of data.
		/// </summary>
		/// <value>
		/// The source of data.
		/// </value>
		[AttributeProvider(typeof(System.ComponentModel.IListSource))]
		[Category("Data")]
		[DefaultValue(null)]
		[NotifyParentProperty(true)]
		[TypeConverter("System.Windows.Forms.Design.DataSourceConverter")]
		public virtual object DataSource
		{
			get { return dataSource; }
			set
			{
				// Clearing the provider first detaches its handler and drops cached results. The
				// next DataProvider access rebuilds the provider from the new source.
				DataProvider = null;
				dataSource = value;
				Assign(dataSource as IRequireStringAmbient, ambient);
			}
		}
		
		/// <summary>
		/// Gets property source.
		/// </summary>
		/// <value>
		/// A <see cref="DataFieldCollection"/> with the property source.
		/// </value>
		[Browsable(false)]
		[NotifyParentProperty(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[TypeConverter(typeof(CollectionTypeConverter))]
        public DataFieldCollection DataFields
		{
			get
			{
				if (dataFields == null)
					dataFields = manager.Set<DataFieldCollection>(new DataFieldCollection(this), 0);
				return dataFields;
			}
		}
		
		/// <summary>
		/// Gets the transformations to apply to data.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[NotifyParentProperty(true)]
		[Browsable(false)]
		public Collection<IDataTransformer> Transformers
		{
			get
			{
				if (dataTransformers == null)
				{
					dataTransformers = manager.Set(new MonitoredCollection<IDataTransformer>(), 1);
					InitializeTransformerChildren();
				}
				return dataTransformers;
			}
		}

		/// <summary>
		/// Gets the property source analysis transformer.
		/// </summary>
		/// <value>
		/// A <see cref="IDataAnalysisTransformer"/> with the data analysis <see cref="AnalysisDataTransformer"/>.
		/// </value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[NotifyParentProperty(true)]
		public IDataAnalysisTransformer DataAnalysisTransformer
		{
			get { return dataAnalysisTransformer; }
		}

		/// <summary>
		/// Fills Data fields from Schema of data source.
		/// </summary>
		public void FillFromSchema()
		{
			if (DataProvider != null)
				DataFields.FillFromSchema(DataProvider.GetItemProperties());
		}
		
		/// <summary>
		/// Reads data.
		/// </summary>
		public void ReadData()
		{
			// Results are cleared up front, so they stay empty even when there is no provider to
			// read from.
			transformResults = null;

			if (DataProvider == null)
				return;

			BeginUpdate();
			// Failed is reset at the start of every read, so Error reflects only the most recent
			// ReadData.
			flags |= ConsumerState.Working2;
			flags &= ~ConsumerState.Failed;

			try
			{
				OnReadData();
			}
			catch
			{
				flags |= ConsumerState.Failed;
			}
			finally
			{
				// The finally block guarantees that Working is cleared and that EndUpdate is
				// paired with BeginUpdate even when OnReadData throws.
				flags &= ~ConsumerState.Working2;
				EndUpdate();
			}
		}
		
		/// <summary>
		/// Fetches the data from the data source.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("Use ReadData")]
		public void ReloadData()
		{
			ReadData();
		}

		/// <summary>
		/// Gets data items from the data consumer.
		/// </summary>
		/// <returns>An array containing data items.</returns>
		public IEnumerable GetDataItems()
		{
			return GetItems(GetDataFields());
		}

		/// <summary>
		/// Gets data item from the data consumer.
		/// </summary>
		public object GetDataItem(int rowIndex, int columnIndex)
		{
			return GetItemByIndex(rowIndex, columnIndex);
		}
		#endregion Properties

		#region IUpdateableConsumer Members

		int IUpdateableConsumer.Insert(EditingDetailsCollection[] details)
		{
			// This throws InvalidOperationException when the provider is not updateable, whereas
			// the Support properties below report None instead of throwing.
			IUpdateableDataProvider provider = GetUpdateableDataProvider();
			
			if (provider.InsertSupport == DataEditingCapability.None)
				return 0;

			// Every row is validated and formatted before any insert happens, so a validation
			// exception stops the whole batch before it is written.
			for (int i = 0; i < details.Length; i++)
			{
				EditingDetailsCollection detail = details[i];

				provider.Validate(detail);
				provider.Format(detail);
			}

			return provider.Insert(details);
		}

		bool IUpdateableConsumer.Update(EditingDetailsCollection oldValues, EditingDetailsCollection newValues)
		{
			IUpdateableDataProvider provider = GetUpdateableDataProvider();

			if (provider.UpdateSupport == DataEditingCapability.None)
				return false;

			// Both value sets are validated before either is formatted.
			provider.Validate(oldValues);
			provider.Validate(newValues);
			provider.Format(oldValues);
			provider.Format(newValues);

			return provider.Update(oldValues, newValues);
		}

		bool IUpdateableConsumer.Delete(EditingDetailsCollection oldValues)
		{
			IUpdateableDataProvider provider = GetUpdateableDataProvider();

			if (provider.DeleteSupport == DataEditingCapability.None)
				return false;

			provider.Validate(oldValues);
			provider.Format(oldValues);

			return provider.Delete(oldValues);
		}

		private IUpdateableDataProvider GetUpdateableDataProvider()
		{
			var provider = DataProvider as IUpdateableDataProvider;

			if (provider == null)
				throw new InvalidOperationException("Given provider does not support editing.");

			return provider;
		}

		DataEditingCapability IUpdateableConsumer.DeleteSupport
		{
			get
			{
				IUpdateableDataProvider provider = (DataProvider as IUpdateableDataProvider);
				return (provider == null) ? DataEditingCapability.None : provider.DeleteSupport;
			}
		}

		DataEditingCapability IUpdateableConsumer.InsertSupport
		{
			get
			{
				IUpdateableDataProvider provider = (DataProvider as IUpdateableDataProvider);
				return (provider == null) ? DataEditingCapability.None : provider.InsertSupport;
			}
		}

		DataEditingCapability IUpdateableConsumer.UpdateSupport
		{
			get
			{
				IUpdateableDataProvider provider = (DataProvider as IUpdateableDataProvider);
				return (provider == null) ? DataEditingCapability.None : provider.UpdateSupport;
			}
		}

		#endregion

        /// <summary>
        /// Gets collection of containers with PropertyManagers
        /// </summary>
        private PropertyManager.ContainerCollection GetContainers()
        {
            // Order is vital!

            PropertyManager.ContainerCollection cc = new PropertyManager.ContainerCollection(2);
            // The indexes passed here must match the positions in manMembers and the switch cases
            // in Save and Load: 0 is DataFields and 1 is Transformers.
            cc.Add(this.dataFields, 0);
            cc.Add(this.dataTransformers, 1);
            return cc;
        }

        /// <summary>
        /// Saves the state of nested interfaces PropertyManagers into given binary writer.
        /// </summary>
        /// <param name="savedPropertyManagers">Binary writer.</param>
        /// <param name="level">Nested level.</param>
        /// <param name="index">Container index.</param>
        /// <param name="reverseOperations">Indicates if any set properties should be cleared.</param>
        /// <param name="isAnyPropertySet">out parameter. Is true then is set to true if IPropertyManagers contains set property. Otherwise it is set to false.</param>
        /// <param name="isAnyPropertyDirty">out parameter. Is true then is set to true if IPropertyManagers contains dirty property. Otherwise it is set to false.</param>
        [CLSCompliant(false)]
        protected virtual void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations,
            out bool isAnyPropertySet, out bool isAnyPropertyDirty)
        {
            this.manager.SaveState(savedPropertyManagers, level, index);
            bool isAnyDirty = isAnyPropertyDirty = false;
            isAnyPropertySet = isAnyDirty;

            // Nested containers are written one level deeper, with their indexes starting at 0.
            this.GetContainers().ResolveNestedProperties(ref this.manager, savedPropertyManagers, level + 1, 0, reverseOperations, ref isAnyPropertySet, ref isAnyPropertyDirty);
        }

        void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations,
            out bool isAnyPropertySet, out bool isAnyPropertyDirty)
        {
            this.ResolveNestedProperties(savedPropertyManagers, level, index, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
        }

        /// <summary>
        /// Restores the state of nested classes PropertyManager from binary writer.
        /// </summary>
        /// <param name="savedPropertyManagers">Binary writer.</param>
        /// <param name="level">Nested level.</param>
        /// <param name="index">Container index.</param>
        /// <param name="reverseOperations">Indicates if any set properties should be cleared.</param>
        [CLSCompliant(false)]
        protected virtual void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
        {
            this.manager.RestoreFromState(savedPropertyManagers, level, index);
            this.GetContainers().RestorePropertyManagers(ref this.manager, savedPropertyManagers, level + 1, 0, reverseOperations);
        }

        void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
        {
            this.RestorePropertyManagers(savedPropertyManagers, level, index, reverseOperations);
        }

        /// <summary>
        /// Resets dirty properties.
        /// </summary>
        protected virtual void ResetDirty()
        {
            this.GetContainers().ResetDirty(ref this.manager);
        }

        void IPropertyManagerContainer.ResetDirty()
        {
            this.ResetDirty();
        }

        /// <summary>
        /// Makes all set properties also dirty.
        /// </summary>
        protected virtual void MakeSetDirty()
        {
            this.GetContainers().MakeSetDirty(ref this.manager);
        }

        void IPropertyManagerContainer.MakeSetDirty()
        {
            this.MakeSetDirty();
        }

        void IPersistable.Save(IPersistWriter writer)
        {
            this.Save(writer);
        }

        /// <summary>
        /// Saves current state.
        /// </summary>
		/// <param name="writer">Binary writer.</param>
        [CLSCompliant(false)]
        protected virtual void Save(IPersistWriter writer)
        {
            this.manager.Save(writer);

            for (int loop = 0; loop < 2; loop++)
            {
                switch (loop)
                {
                    case 0:
                        // Each collection is written only when the manager says so for that slot.
                        if (this.manager.ShouldSerialize(writer, 0))
                        {
                            writer.WriteCollection("DataFields", this.dataFields, typeof(DataFieldCollection), null);
                        }
                        break;
                    case 1:
                        if (this.manager.ShouldSerialize(writer, 1))
                        {
                            writer.WriteCollection("Transformers", this.dataTransformers, typeof(MonitoredCollection<IDataTransformer>), null);
                        }
                        break;
                }
            }
        }

        void IPersistable.Load(IPersistReader read)
        {
            this.Load(read);
        }

        /// <summary>
        /// Loads previously saved state.
        /// </summary>
		/// <param name="reader">Binary reader.</param>
        [CLSCompliant(false)]
        protected virtual void Load(IPersistReader reader)
        {
            bool preparing, wasRead;
            DataFieldCollection savedDataFields = null;
            MonitoredCollection<IDataTransformer> savedDataTransformers = null;
			
			// The Working flag is set before any state is read, so a subclass reacting to changes
			// during a load can see Working.
			this.ReadArchive(reader);

            this.manager.Load(reader);
            // "preparing" is true when the archive style does NOT carry the preparing bit. In that
            // case, a collection that was not read is reset to null through the manager.
            preparing = (reader.Style & PersistStyle.ApplyProperties) == 0x0;

            for (int loop = 0; loop < 2; loop++)
            {
                wasRead = false;

                switch (loop)
                {
                    case 0:
                        if (this.manager.ShouldSerialize(reader, 0))
                        {
                            savedDataFields = (DataFieldCollection)reader.ReadCollection("DataFields", this.dataFields, typeof(DataFieldCollection), null, out wasRead);
                            if (wasRead)
                                this.dataFields = this.manager.Set(savedDataFields, 0);
                        }
                        if (preparing && !wasRead)
                            this.dataFields = this.manager.Reset<DataFieldCollection>(0, null);
                        break;
                    case 1:
                        if (this.manager.ShouldSerialize(reader, 1))
                        {
                            savedDataTransformers = (MonitoredCollection<IDataTransformer>)reader.ReadCollection("Transformers", this.dataTransformers, typeof(MonitoredCollection<IDataTransformer>), null, out wasRead);
                            if (wasRead)
                                this.dataTransformers = this.manager.Set(savedDataTransformers, 1);
                        }
                        if (preparing && !wasRead)
                            this.dataTransformers = this.manager.Reset<MonitoredCollection<IDataTransformer>>(1, null);
                        break;
                }
            }

            // Rewiring runs last, after both collections have been replaced by what was loaded.
            this.Read(reader);
        }

		private void OnTransformersChanged(object sender, ListChangedEventArgs changed)
		{
			// Only the first analysis transformer found is used. If none is present, there is
			// none.
			this.dataAnalysisTransformer = null;
			foreach (IDataTransformer transformer in dataTransformers)
			{
				IDataAnalysisTransformer newTransformer = transformer as IDataAnalysisTransformer;
				if (newTransformer != null)
				{
					this.dataAnalysisTransformer = newTransformer;
					dataAnalysisTransformer.ResolveReferences(dataFields);
					break;
				}
			}

			// Every change to the transformer list is treated as a data change.
			dataChangedHandler(sender, changed);

			if (changed.ListChangedType == ListChangedType.ItemAdded || changed.ListChangedType == ListChangedType.ItemChanged)
			{
				// Newly added or replaced transformers are subscribed to, once. A replaced transformer
				// that is removed keeps its subscription.
				if (dataTransformers[changed.NewIndex] != null)
				{
					dataTransformers[changed.NewIndex].DataChanged -= dataChangedHandler;
					dataTransformers[changed.NewIndex].DataChanged += dataChangedHandler;
				}
			}
		}

		#region Private Enumerations
		private enum ConsumerState
		{
			/// <summary>
			/// These are bit flags combined with | and &amp;, so each value must be a distinct
			/// power of two.
			/// </summary>
			Working2 = 0x1,
			Pending = 0x2,
			Failed = 0x4
		}

		private static class ProviderModes
		{
			public const int
				None = 0x0,
				Active = 0x1;
		}
		#endregion
	}
}
