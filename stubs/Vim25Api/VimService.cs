// Stand-in for the host (ESXi or vCenter) behind the vSphere web-service client: a plain in-process
// inventory, not a rebuilt host. It reads the XML file that the VIM_INVENTORY environment variable
// names: the user and password, the about texts, the property names whose values it sets itself, and
// nested <object> elements (their nesting is the parent chain; a datastore's path attribute is the
// local folder behind it). Tasks finish at once; power, snapshots, MakeDirectory and RegisterVM_Task
// change the inventory in memory; the view manager's viewList names the container views still open.
// The Url is not parsed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Vim25Api
{
	public class VimService
	{
		private sealed class Node
		{
			public ManagedObjectReference mor;
			public Node parent;
			public string folder;
			public Dictionary<string, object> props = new Dictionary<string, object>();
		}

		public string Url;

		private readonly XElement names;
		private readonly XElement root;
		private readonly ServiceContent content;
		private readonly Dictionary<string, Node> objects = new Dictionary<string, Node>();
		private readonly Dictionary<string, List<Node>> views = new Dictionary<string, List<Node>>();
		private readonly Dictionary<string, PropertyFilterSpec> filters = new Dictionary<string, PropertyFilterSpec>();
		private readonly Dictionary<string, Node> snapshotOwners = new Dictionary<string, Node>();
		private int counter;

		public VimService()
		{
			string file = Path.GetFullPath(Environment.GetEnvironmentVariable("VIM_INVENTORY"));
			root = XElement.Load(file);
			names = root.Element("names");
			Node top = Load(root.Element("object"), null, Path.GetDirectoryName(file));
			XElement about = root.Element("about");
			content = new ServiceContent
			{
				about = new AboutInfo { fullName = (string)about.Attribute("fullName"), version = (string)about.Attribute("version"), apiVersion = (string)about.Attribute("apiVersion") },
				rootFolder = top.mor,
				propertyCollector = Mor("PropertyCollector", "propertyCollector"),
				viewManager = Mor("ViewManager", "ViewManager"),
				fileManager = Mor("FileManager", "FileManager"),
				sessionManager = Mor("SessionManager", "SessionManager")
			};
			objects[content.viewManager.Value] = new Node { mor = content.viewManager };
			foreach (XElement prop in root.Descendants("prop").Where(p => p.Attribute("ref") != null))
			{
				objects[(string)prop.Parent.Attribute("id")].props[(string)prop.Attribute("name")] = objects[(string)prop.Attribute("ref")].mor;
			}
		}

		private string Name(string key)
		{
			return (string)names.Attribute(key);
		}

		private static ManagedObjectReference Mor(string type, string value)
		{
			return new ManagedObjectReference { type = type, Value = value };
		}

		private Node Load(XElement element, Node parent, string baseDirectory)
		{
			Node node = new Node { mor = Mor((string)element.Attribute("type"), (string)element.Attribute("id")), parent = parent };
			if (element.Attribute("path") != null)
			{
				node.folder = Path.Combine(baseDirectory, (string)element.Attribute("path"));
			}
			if (parent != null)
			{
				node.props[Name("parent")] = parent.mor;
			}
			foreach (XElement prop in element.Elements("prop").Where(p => p.Attribute("ref") == null))
			{
				string typeName = (string)prop.Attribute("type");
				object value = prop.Value;
				if (typeName != null)
				{
					value = new XmlSerializer(Type.GetType(typeName, true)).Deserialize(prop.Elements().First().CreateReader());
				}
				node.props[(string)prop.Attribute("name")] = value;
			}
			objects[node.mor.Value] = node;
			foreach (XElement child in element.Elements("object"))
			{
				Load(child, node, baseDirectory);
			}
			return node;
		}

		private Node Find(ManagedObjectReference mor)
		{
			if (mor == null || !objects.TryGetValue(mor.Value, out Node node))
			{
				// This is a plain Exception here, where the client raises a SoapException.
				throw new Exception("The object has already been deleted or has not been completely created.");
			}
			return node;
		}

		private static ObjectContent Content(Node node, string[] paths)
		{
			DynamicProperty[] props = paths.Where(node.props.ContainsKey).Select(p => new DynamicProperty { name = p, val = node.props[p] }).ToArray();
			return new ObjectContent { obj = node.mor, propSet = props.Length == 0 ? null : props };
		}

		private ManagedObjectReference Task(string error, object result)
		{
			Node task = new Node { mor = Mor("Task", "task-" + (++counter)) };
			task.props[Name("state")] = error == null ? TaskInfoState.success : TaskInfoState.error;
			task.props[Name("result")] = result;
			task.props[Name("error")] = error == null ? null : new LocalizedMethodFault { localizedMessage = error };
			objects[task.mor.Value] = task;
			return task.mor;
		}

		private string LocalPath(string datastorePath)
		{
			Match match = Regex.Match(datastorePath, @"^\[([^\]]+)\] ?(.*)$");
			Node datastore = match.Success ? objects.Values.FirstOrDefault(n => n.folder != null && Equals(n.props[Name("name")], match.Groups[1].Value)) : null;
			if (datastore == null)
			{
				throw new ArgumentException("Invalid datastore path '" + datastorePath + "'.");
			}
			return Path.Combine(datastore.folder, match.Groups[2].Value);
		}

		public ServiceContent RetrieveServiceContent(ManagedObjectReference serviceInstance)
		{
			return content;
		}

		public void Login(ManagedObjectReference sessionManager, string userName, string password, string locale)
		{
			if (userName != (string)root.Attribute("user") || password != (string)root.Attribute("password"))
			{
				throw new Exception("Cannot complete login due to an incorrect user name or password.");
			}
		}

		public void Logout(ManagedObjectReference sessionManager)
		{
		}

		public ManagedObjectReference CreateContainerView(ManagedObjectReference viewManager, ManagedObjectReference container, string[] type, bool recursive)
		{
			Node top = Find(container);
			// An empty type list selects nothing here, while a host then takes every type; members
			// are fixed when the view is made.
			List<Node> members = objects.Values.Where(n => type.Contains(n.mor.type) && (n.parent == top || recursive && IsBelow(n, top))).ToList();
			ManagedObjectReference view = Mor("ContainerView", "session[" + (++counter) + "]");
			views[view.Value] = members;
			ListViews();
			return view;
		}

		public void DestroyView(ManagedObjectReference view)
		{
			views.Remove(view.Value);
			ListViews();
		}

		private void ListViews()
		{
			objects[content.viewManager.Value].props["viewList"] = views.Keys.Select(v => Mor("ContainerView", v)).ToArray();
		}

		private static bool IsBelow(Node node, Node top)
		{
			for (Node n = node.parent; n != null; n = n.parent)
			{
				if (n == top)
				{
					return true;
				}
			}
			return false;
		}

		public ObjectContent[] RetrieveProperties(ManagedObjectReference propertyCollector, PropertyFilterSpec[] specSet)
		{
			List<ObjectContent> result = new List<ObjectContent>();
			foreach (PropertyFilterSpec spec in specSet)
			{
				foreach (ObjectSpec objectSpec in spec.objectSet)
				{
					// Traversal specs, skip flags and every PropertySpec after the first are
					// ignored.
					IEnumerable<Node> nodes = views.TryGetValue(objectSpec.obj.Value, out List<Node> members) ? members : new List<Node> { Find(objectSpec.obj) };
					result.AddRange(nodes.Select(n => Content(n, spec.propSet[0].pathSet)));
				}
			}
			return result.ToArray();
		}

		public ManagedObjectReference CreateFilter(ManagedObjectReference propertyCollector, PropertyFilterSpec spec, bool partialUpdates)
		{
			ManagedObjectReference filter = Mor("PropertyFilter", "filter-" + (++counter));
			filters[filter.Value] = spec;
			return filter;
		}

		/// <summary>Returns the current values of every filter's properties at once.</summary>
		public UpdateSet WaitForUpdates(ManagedObjectReference propertyCollector, string version)
		{
			// The version is ignored: every call returns at once with all current values, where a
			// host blocks until something changes.
			return new UpdateSet
			{
				version = (++counter).ToString(),
				filterSet = filters.Select(f => new PropertyFilterUpdate
				{
					filter = Mor("PropertyFilter", f.Key),
					objectSet = f.Value.objectSet.Select(o => Content(Find(o.obj), f.Value.propSet[0].pathSet)).Select(c => new ObjectUpdate
					{
						obj = c.obj,
						changeSet = (c.propSet ?? new DynamicProperty[0]).Select(p => new PropertyChange { name = p.name, val = p.val }).ToArray()
					}).ToArray()
				}).ToArray()
			};
		}

		public void DestroyPropertyFilter(ManagedObjectReference filter)
		{
			filters.Remove(filter.Value);
		}

		public void ShutdownGuest(ManagedObjectReference vm)
		{
			// This takes effect at once; on a host, the guest shuts down later.
			Find(vm).props[Name("power")] = Name("poweredOff");
		}

		public ManagedObjectReference PowerOffVM_Task(ManagedObjectReference vm)
		{
			ShutdownGuest(vm);
			return Task(null, null);
		}

		public ManagedObjectReference PowerOnVM_Task(ManagedObjectReference vm, ManagedObjectReference host)
		{
			// There is no power-state check: powering on a running VM succeeds here, where a host
			// fails the task.
			Find(vm).props[Name("power")] = Name("poweredOn");
			return Task(null, null);
		}

		/// <summary>A VM's snapshots form one chain: a new one is added at the end of it.</summary>
		public ManagedObjectReference CreateSnapshot_Task(ManagedObjectReference vm, string name, string description, bool memory, bool quiesce)
		{
			Node node = Find(vm);
			VirtualMachineSnapshotTree tree = new VirtualMachineSnapshotTree { name = name, description = description, snapshot = Mor("VirtualMachineSnapshot", "snapshot-" + (++counter)) };
			node.props.TryGetValue(Name("snapshot"), out object value);
			if (value is VirtualMachineSnapshotInfo info)
			{
				VirtualMachineSnapshotTree last = info.rootSnapshotList[0];
				while (last.childSnapshotList != null)
				{
					last = last.childSnapshotList[0];
				}
				last.childSnapshotList = new[] { tree };
			}
			else
			{
				node.props[Name("snapshot")] = new VirtualMachineSnapshotInfo { rootSnapshotList = new[] { tree } };
			}
			snapshotOwners[tree.snapshot.Value] = node;
			return Task(null, tree.snapshot);
		}

		public ManagedObjectReference RemoveSnapshot_Task(ManagedObjectReference snapshot, bool removeChildren, bool consolidate, bool consolidateSpecified)
		{
			if (!snapshotOwners.TryGetValue(snapshot.Value, out Node node))
			{
				return Task("The object has already been deleted or has not been completely created.", null);
			}
			snapshotOwners.Remove(snapshot.Value);
			VirtualMachineSnapshotInfo info = (VirtualMachineSnapshotInfo)node.props[Name("snapshot")];
			// removeChildren is ignored; the children always move up.
			info.rootSnapshotList = Without(info.rootSnapshotList, snapshot.Value);
			if (info.rootSnapshotList == null)
			{
				node.props.Remove(Name("snapshot"));
			}
			return Task(null, null);
		}

		/// <summary>The list with the snapshot taken out; its children take its place.</summary>
		private static VirtualMachineSnapshotTree[] Without(VirtualMachineSnapshotTree[] list, string value)
		{
			List<VirtualMachineSnapshotTree> result = new List<VirtualMachineSnapshotTree>();
			foreach (VirtualMachineSnapshotTree tree in list ?? new VirtualMachineSnapshotTree[0])
			{
				if (tree.snapshot.Value == value)
				{
					result.AddRange(tree.childSnapshotList ?? new VirtualMachineSnapshotTree[0]);
				}
				else
				{
					tree.childSnapshotList = Without(tree.childSnapshotList, value);
					result.Add(tree);
				}
			}
			return result.Count == 0 ? null : result.ToArray();
		}

		public void MakeDirectory(ManagedObjectReference fileManager, string name, ManagedObjectReference datacenter, bool createParentDirectories, bool createParentDirectoriesSpecified)
		{
			// Parents are always made, whatever createParentDirectories says.
			string path = LocalPath(name);
			if (Directory.Exists(path))
			{
				throw new Exception("Cannot complete the operation because the file or folder " + name + " already exists");
			}
			Directory.CreateDirectory(path);
		}

		public ManagedObjectReference RegisterVM_Task(ManagedObjectReference folder, string path, string name, bool asTemplate, ManagedObjectReference pool, ManagedObjectReference host)
		{
			if (!File.Exists(LocalPath(path)))
			{
				return Task("File " + path + " was not found", null);
			}
			Node vm = new Node { mor = Mor("VirtualMachine", "vm-" + (++counter)), parent = Find(folder) };
			vm.props[Name("parent")] = folder;
			vm.props[Name("name")] = name;
			vm.props[Name("power")] = Name("poweredOff");
			objects[vm.mor.Value] = vm;
			return Task(null, vm.mor);
		}
	}
}
