/*
 * Reads server-side object properties and waits on tasks through the property collector of one
 * shared connection. RetrieveByType builds a temporary container view of a single type below a
 * container or the root folder, fetches one property per object and destroys the view;
 * FindObjectByProperty and ListObjectValues scan that result. RetrieveProperties reads named
 * properties of one object, and GetPropertyValue returns the first value of a single one.
 * WaitForTaskCompletion creates a filter on three task properties, polls WaitForUpdates with the
 * last version until the task succeeds or reports a fault, and removes the filter however the wait
 * ends.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Vim25Api;

public sealed class VimPropertyService
{
    /// <summary>
    /// Passed in by the owning context, so every call here uses that connection's current service
    /// and service content.
    /// </summary>
    private TaskStatus connection;

    public VimPropertyService(TaskStatus connection)
    {
        this.connection = connection;
    }

    /// <summary>
    /// Returns one ObjectContent per object of the given type found below the container, each
    /// carrying only the single property requested further down.
    /// </summary>
    private ObjectContent[] RetrieveByType(ManagedObjectReference container, string type)
    {
        ManagedObjectReference viewManager = this.connection.GetServiceContent().viewManager;
        ManagedObjectReference propertyCollector = this.connection.GetServiceContent().propertyCollector;
        VimService service = this.connection.GetService();
        // Interaction.IIf evaluates both branches, so GetRootFolder is called even when a
        // container is given; a null container falls back to the root folder.
        ManagedObjectReference root = (ManagedObjectReference)Interaction.IIf(container == null, this.connection.GetRootFolder(), container);
        // The final true makes the view recursive, so objects in nested folders are included, not
        // only direct children.
        ManagedObjectReference view = service.CreateContainerView(viewManager, root, new string[] { type }, true);

        ObjectSpec objectSpec = new ObjectSpec();
        objectSpec.obj = view;
        // With skip set, the view object itself is left out of the result; only objects reached
        // through the traversal are reported.
        objectSpec.skip = true;

        TraversalSpec traversal = new TraversalSpec();
        traversal.name = LookupStrings.Get(-865953588);
        traversal.path = LookupStrings.Get(-865953579);
        traversal.skip = false;
        traversal.type = LookupStrings.Get(-865953554);
        objectSpec.selectSet = new SelectionSpec[] { traversal };

        PropertySpec propertySpec = new PropertySpec();
        propertySpec.type = type;
        // Only one property path is requested, which is why callers read propSet[0] of each
        // result.
        propertySpec.pathSet = new string[] { LookupStrings.Get(-865959084) };

        PropertyFilterSpec filterSpec = new PropertyFilterSpec();
        filterSpec.objectSet = new ObjectSpec[] { objectSpec };
        filterSpec.propSet = new PropertySpec[] { propertySpec };

        ObjectContent[] contents = this.connection.GetService().RetrieveProperties(propertyCollector, new PropertyFilterSpec[] { filterSpec });
        // The view is only needed for this one retrieval, so it is destroyed on the host again.
        service.DestroyView(view);
        return contents;
    }

    /// <summary>
    /// The property spec type is taken from the reference itself, so every listed path must exist
    /// on that object's type.
    /// </summary>
    private ObjectContent[] RetrieveProperties(ManagedObjectReference reference, string[] properties)
    {
        ManagedObjectReference propertyCollector = this.connection.GetServiceContent().propertyCollector;

        ObjectSpec objectSpec = new ObjectSpec();
        objectSpec.obj = reference;
        objectSpec.skip = false;

        PropertySpec propertySpec = new PropertySpec();
        propertySpec.type = reference.type;
        propertySpec.pathSet = properties;

        PropertyFilterSpec filterSpec = new PropertyFilterSpec();
        filterSpec.objectSet = new ObjectSpec[] { objectSpec };
        filterSpec.propSet = new PropertySpec[] { propertySpec };

        return this.connection.GetService().RetrieveProperties(propertyCollector, new PropertyFilterSpec[] { filterSpec });
    }

    public object GetPropertyValue(ManagedObjectReference reference, string property)
    {
        ObjectContent[] contents = this.RetrieveProperties(reference, new string[] { property });
        object value = null;
        // An object whose requested property is unset comes back with a null propSet, so null is
        // returned both for that case and for an empty result.
        if (contents.Length > 0 && contents[0].propSet != null)
        {
            value = RuntimeHelpers.GetObjectValue(contents[0].propSet[0].val);
        }
        return value;
    }

    /// <summary>
    /// Returns the first object of the given type below the container whose retrieved property equals the given value.
    /// </summary>
    /// <param name="container"></param>
    /// <param name="type"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public ManagedObjectReference FindObjectByProperty(ManagedObjectReference container, string type, string value)
    {
        ManagedObjectReference found = null;
        // Objects are checked in the order the collector returns them and the first match wins;
        // null is returned when none match.
        foreach (ObjectContent content in this.RetrieveByType(container, type))
        {
            // The final false selects a binary, case-sensitive comparison, so values differing
            // only in case do not match.
            if (Operators.ConditionalCompareObjectEqual(content.propSet[0].val, value, false))
            {
                found = content.obj;
                break;
            }
        }
        return found;
    }

    /// <summary>
    /// Each entry is a two-element ArrayList holding the object reference at index 0 and its
    /// retrieved property value at index 1; no objects gives an empty list.
    /// </summary>
    public ArrayList ListObjectValues(ManagedObjectReference container, string type)
    {
        ArrayList result = new ArrayList();
        foreach (ObjectContent content in this.RetrieveByType(container, type))
        {
            ArrayList entry = new ArrayList();
            entry.Add(content.obj);
            entry.Add(RuntimeHelpers.GetObjectValue(content.propSet[0].val));
            result.Add(entry);
        }
        return result;
    }

    /// <summary>
    /// Blocks the calling thread until the task reaches the success state, printing progress along
    /// the way.
    /// </summary>
    public void WaitForTaskCompletion(ManagedObjectReference task)
    {
        ManagedObjectReference propertyCollector = this.connection.GetServiceContent().propertyCollector;

        ObjectSpec objectSpec = new ObjectSpec();
        objectSpec.obj = task;
        objectSpec.skip = false;

        PropertySpec propertySpec = new PropertySpec();
        propertySpec.type = task.type;
        // The loop below reads the first path as the task state, the second as an integer progress
        // and the third as the fault.
        propertySpec.pathSet = new string[]
        {
            LookupStrings.Get(-865953542),
            LookupStrings.Get(-865953531),
            LookupStrings.Get(-865953519)
        };

        PropertyFilterSpec filterSpec = new PropertyFilterSpec();
        filterSpec.objectSet = new ObjectSpec[] { objectSpec };
        filterSpec.propSet = new PropertySpec[] { propertySpec };

        // The filter must exist before WaitForUpdates so that the updates cover this task; it is
        // destroyed however the wait ends: success, an error state or a failed call.
        ManagedObjectReference filter = this.connection.GetService().CreateFilter(propertyCollector, filterSpec, true);
        // An empty version makes the first WaitForUpdates return the current values; later calls
        // pass the previous version so only newer changes come back.
        string version = string.Empty;
        TaskInfoState state = TaskInfoState.queued;
        LocalizedMethodFault fault = null;
        try
        {
            do
            {
                UpdateSet updates = this.connection.GetService().WaitForUpdates(propertyCollector, version);
                version = updates.version;
                // Only one filter on one object exists, so only the first filter set and its first
                // object are read.
                foreach (PropertyChange change in updates.filterSet[0].objectSet[0].changeSet)
                {
                    string changeName = change.name;
                    if (Operators.CompareString(changeName, LookupStrings.Get(-865953542), false) == 0)
                    {
                        state = (TaskInfoState)Conversions.ToInteger(change.val);
                    }
                    else if (Operators.CompareString(changeName, LookupStrings.Get(-865953531), false) == 0)
                    {
                        int progress = Conversions.ToInteger(change.val);
                        Console.WriteLine(LookupStrings.Get(-865953504) + progress.ToString());
                    }
                    else if (Operators.CompareString(changeName, LookupStrings.Get(-865953519), false) == 0)
                    {
                        fault = (LocalizedMethodFault)change.val;
                    }
                }
                // State and fault arrive as separate changes, possibly in different update sets, so
                // the fault is kept, and an error state is thrown once its fault has arrived.
                if (state == TaskInfoState.error && fault != null)
                {
                    throw new Exception(fault.localizedMessage);
                }
                // A 200 ms pause follows each round before the next WaitForUpdates.
                System.Threading.Thread.Sleep(200);
            }
            while (state != TaskInfoState.success);
            Console.WriteLine(LookupStrings.Get(-865953488));
        }
        finally
        {
            this.connection.GetService().DestroyPropertyFilter(filter);
        }
    }
}
