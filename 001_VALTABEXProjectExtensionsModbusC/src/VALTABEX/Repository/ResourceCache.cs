/*
 * Looks up named resources first in an in-memory byte cache, then as files under LocalResourcePath
 * and each AdditionalLocalResourcePaths entry, and finally as manifest resources in
 * ResourceAssembly. The cache keeps entries in insertion order and, when adding would exceed
 * MaxCacheSize, evicts the oldest entries first. CurrentCacheSize tracks the byte total. Add and
 * both Remove overloads change the list and the size under _AccessLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Specialized;


namespace VALTABEX.Repository
{
	public class ResourceCache
	{

		#region --- fields ---

		/// <summary>
		/// Maps each key to its byte[]; insertion order is the eviction order.
		/// </summary>
		private OrderedDictionary _CacheList = new OrderedDictionary();

		private object _AccessLock = new object();
		private List<string> _AdditionalLocalResourcePaths = new List<string>();
		#endregion

		
		#region --- constructor 


		/// <summary>
		/// By default, files are read from the executing assembly's folder and embedded resources
		/// from that same assembly.
		/// </summary>
		public ResourceCache(int maxCacheSize)
		{
			LocalResourcePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			MaxCacheSize = maxCacheSize;
			FileSystemCaching = true;
			ResourceAssembly = Assembly.GetExecutingAssembly();
		}
		#endregion


		#region --- properties ---


		private Assembly _ResourceAssembly;
		public Assembly ResourceAssembly
		{
			get
			{
				return _ResourceAssembly;
			}
			set
			{
				_ResourceAssembly = value;
			}
		}


		private int _MaxCacheSize;
		public int MaxCacheSize
		{
			get { return _MaxCacheSize; }
			private set { _MaxCacheSize = value; }
		}


		private string _LocalResourcePath;
		public string LocalResourcePath
		{
			get
			{
				return _LocalResourcePath;
			}
			set
			{
				_LocalResourcePath = value;
			}
		}


		public List<string> AdditionalLocalResourcePaths
		{
			get
			{
				return _AdditionalLocalResourcePaths;
			}
		}


		private bool _FileSystemCaching = true;
		public bool FileSystemCaching
		{
			get { return _FileSystemCaching; }
			set { _FileSystemCaching = value; }
		}


		/// <summary>
		/// Each read wraps the cached bytes in a new MemoryStream; a key that is not cached gives
		/// null.
		/// </summary>
		public Stream this[string key]
		{
			get
			{
				byte[] data = _CacheList[key] as byte[];
				System.IO.MemoryStream result = null;
				if (data != null)
				{
					result = new System.IO.MemoryStream(data);
				}
				return result;
			}
		}


		public bool Contains(string key)
		{
			return _CacheList.Contains(key);
		}
		#endregion

		private int _CurrentCacheSize = 0;
		public int CurrentCacheSize
		{
			get { return _CurrentCacheSize; }
		}

		
		#region --- methods ---
 
		
		/// <summary>
		/// Any old entry under the key is removed first so its bytes are not counted twice, and
		/// data larger than MaxCacheSize is not stored. Example: with a maximum of 100 and cached
		/// entries of 40 then 50, adding 30 evicts the 40, leaving 50 + 30 = 80.
		/// </summary>
		private void Add(String key, byte[] data)
		{
			Remove(key);
			byte[] tmp;

			lock (_AccessLock)
			{
				if (data.Length > MaxCacheSize)
				{
					return;
				}
			
				// The loop ends because data.Length <= MaxCacheSize, so emptying the list always
				// makes room.
				while (CurrentCacheSize + data.Length > MaxCacheSize)
				{
					Debug.Write("Cache full -> removing element ...");
					tmp = (byte[])_CacheList[0];
					_CacheList.RemoveAt(0);  //Remove first item (FIFO)
					_CurrentCacheSize -= tmp.Length;
					Debug.WriteLine("new size: " + _CurrentCacheSize);
				}
				_CurrentCacheSize += data.Length;
                Debug.WriteLine("Adding Resource: " + key + " [" + _CurrentCacheSize + " Bytes]");
				_CacheList.Add(key, data);	
			}		
		}


		/// <summary>
		/// An index outside the list returns false and changes nothing.
		/// </summary>
		private bool Remove(int index)
		{
			byte[] tmp;
			
			if ((index >= _CacheList.Count) || (index < 0))
			{
				return false;
			}

			lock (_AccessLock)
			{
				// Get pointer to byte[] Obj at given index
				tmp = (byte[])_CacheList[index];
				// Remove byte[] Obj from OrderedDic 
				_CacheList.RemoveAt(index);
				_CurrentCacheSize -= tmp.Length;
			}

			return true;
		}


		private bool Remove(String key)
		{
			byte[] tmp;

			// A null, empty or unknown key returns false without changing the size.
			if (string.IsNullOrEmpty(key) || (!_CacheList.Contains(key)))
			{
				return false;
			}
			
			lock (_AccessLock)
			{ 
				tmp = (byte[])_CacheList[key];
				_CacheList.Remove(key);
				_CurrentCacheSize -= tmp.Length;
			}
			
			return true;
		}


		/// <summary>
		/// Uses the assembly's simple name as the resource namespace.
		/// </summary>
		public Stream TryGetResource(string requestedResource)
		{
			string resNs = _ResourceAssembly.GetName().Name;
			return TryGetResource(requestedResource, resNs);
		}


		public Stream TryGetResource(string requestedResource, object scopeObject)
		{
			// A null scope falls back to the assembly name; otherwise the namespace of the scope
			// object's type is used.
			if (scopeObject != null)
			{
				string resNs = scopeObject.GetType().Namespace;
				return TryGetResource(requestedResource, resNs);
			}
			else
			{
				return TryGetResource(requestedResource);
			}
		}


		/// <summary>
		/// Search order is the cache, then LocalResourcePath, then each additional path in list
		/// order, then the embedded resource; the first hit wins.
		/// </summary>
		public Stream TryGetResource(string requestedResource, string resourceNamespace)
		{
			Stream data = this[requestedResource];
			if (data != null)
			{
				return data;
			}

			string fqn = string.Empty;

			// Forward slashes become backslashes for the file system lookup.
			string relativePath = requestedResource.Replace("/", "\\");
			string fn = System.IO.Path.Combine(LocalResourcePath, relativePath);
			data = TryReadFromDisk(fn);

			fqn = fn;

			if (data == null)
			{
				foreach (var additionalPath in AdditionalLocalResourcePaths)
				{
					fn = System.IO.Path.Combine(additionalPath, relativePath);
					data = TryReadFromDisk(fn);

					if (data != null)
					{
						fqn = fn;
						break;
					}
				}
			}


			string fns;
			if (data == null)
			{
				// Example: "img/my-icons/a-b.png" under namespace N gives
				// "N.Resources.img.my_icons.a-b.png", because hyphens become underscores in folder
				// segments only.
				fns = GetResourceName(resourceNamespace + ".Resources", requestedResource.Split(new char[] { '/', '\\' }));
				data = _ResourceAssembly.GetManifestResourceStream(fns);
				if (data != null)
				{
					fqn = fns;
				}
			}

			if (!string.IsNullOrEmpty(fqn))
			{
				Debug.WriteLine("Loading Resource " + fqn);
			}
			return data;
		}


		protected string GetResourceName(string baseNamespace, string[] segments)
		{
			string ns = string.Empty;
			
			List<string> parts = new List<string>();
			// Folder segments are rewritten in place in the caller's array; the last segment (the
			// file name) keeps its hyphens.
			for (int i = 0; i < segments.Length; i++)
			{
				if (i < segments.Length - 1)
				{
					segments[i] = segments [i].Replace ('-', '_');
				}
				
				parts.Add(segments[i].Replace('/', '.'));
			}
			ns = string.Join(".", parts.ToArray());
			
			return baseNamespace + "." + ns;
		}
 
 
		/// <summary>
		/// Returns an open FileStream that the caller must dispose, or null for an empty path or a
		/// missing file.
		/// </summary>
		private System.IO.Stream TryReadFromDisk(string filePath)
		{
			System.IO.Stream result = null;
			if (!string.IsNullOrEmpty(filePath))
			{
				System.IO.FileInfo fi = new System.IO.FileInfo(filePath);
				if (fi.Exists)
				{
					result = fi.OpenRead();
				}
			}

			return result;
		}
		#endregion // -- methods

	}

}
