/*
 * Wraps one virtual machine, identified by a name and a managed object reference, and acts on it
 * through the shared Deployer.Context: properties are read with its PropertyService and power
 * operations go through its Connection. Snapshots are cached in a SnapshotList that LoadSnapshots
 * fills and that the snapshot methods then work on. The file-listing methods collect the file
 * names that make up the machine, its snapshots and its disks. GetDiskFiles also adds the selected
 * disks' capacities to the total that GetTotalDiskCapacity reports, so that total stays 0 until
 * GetDiskFiles has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Vim25Api;

public sealed class VirtualMachine
{
    private string name = string.Empty;

    private ManagedObjectReference reference = null;

    /// <summary>
    /// Filled by LoadSnapshots; SelectSnapshot and RemoveLastSnapshot work on the entries loaded
    /// there.
    /// </summary>
    private SnapshotList snapshots = new SnapshotList();

    /// <summary>
    /// Sum of capacityInKB over the disks selected in GetDiskFiles, so the unit is kilobytes.
    /// </summary>
    private long totalDiskCapacity = 0L;

    public VirtualMachine(string name, ManagedObjectReference reference)
    {
        this.name = name;
        this.reference = reference;
    }

    public string GetName()
    {
        return this.name;
    }

    public ManagedObjectReference GetReference()
    {
        return this.reference;
    }

    public string ReadStringProperty()
    {
        return Conversions.ToString(Deployer.Context.PropertyService.GetPropertyValue(this.reference, LookupStrings.Get(-865959135)));
    }

    public long GetTotalDiskCapacity()
    {
        return this.totalDiskCapacity;
    }

    public void LoadSnapshots()
    {
        this.snapshots.Clear();
        // A machine whose snapshot property is unset yields null here, since GetPropertyValue
        // returns null in that case, and the list stays empty.
        VirtualMachineSnapshotInfo info = (VirtualMachineSnapshotInfo)Deployer.Context.PropertyService.GetPropertyValue(this.reference, LookupStrings.Get(-865953443));
        if (info != null)
        {
            this.snapshots.AddTree(info.rootSnapshotList[0]);
            // Walks down the first-child chain: for a root A whose first child is B, whose first
            // child is C, AddTree receives A, B and C in that order; the loop stops at a node with
            // no child list.
            for (VirtualMachineSnapshotTree[] children = info.rootSnapshotList[0].childSnapshotList; children != null; children = children[0].childSnapshotList)
            {
                this.snapshots.AddTree(children[0]);
            }
        }
    }

    /// <summary>
    /// Removes from the cached list every snapshot whose name matches exactly, with a
    /// case-sensitive comparison.
    /// </summary>
    public void SelectSnapshot(string snapshotName)
    {
        AppLogger.Log(LookupStrings.Get(-865953454));
        // Walking from the end keeps the indices still to be checked valid if RemoveSnapshot
        // shortens the list.
        for (int index = this.snapshots.Count - 1; index >= 0; index = index - 1)
        {
            if (Operators.CompareString(((SnapshotInfo)this.snapshots[index]).GetName(), snapshotName, false) == 0)
            {
                this.snapshots.RemoveSnapshot((SnapshotInfo)this.snapshots[index]);
            }
        }
        AppLogger.Log(LookupStrings.Get(-865953436));
    }

    public void RemoveLastSnapshot()
    {
        AppLogger.Log(LookupStrings.Get(-865953410));
        // Takes the last cached entry, so at least one entry must be loaded before this is called.
        this.snapshots.RemoveSnapshot((SnapshotInfo)this.snapshots[this.snapshots.Count - 1]);
        AppLogger.Log(LookupStrings.Get(-865953424));
    }

    public void AddSnapshot(string snapshotName, string description, bool memory, bool quiesce)
    {
        AppLogger.Log(LookupStrings.Get(-865953398));
        this.snapshots.AddSnapshot(this.reference, snapshotName, description, memory, quiesce);
        AppLogger.Log(LookupStrings.Get(-865953380));
    }

    /// <summary>
    /// Asks the guest to shut down and waits for power state 0, then forces a power-off if that
    /// state is not reached; a machine already in state 0 is left untouched.
    /// </summary>
    public void PowerOffGracefully()
    {
        if (this.GetPowerState() == 0)
        {
            return;
        }
        AppLogger.Log(LookupStrings.Get(-865953386) + this.name);
        Deployer.Context.Connection.GetService().ShutdownGuest(this.reference);
        // The countdown runs for remaining = 300000, 295000, ... 0, so up to 61 checks with a 5 s
        // pause each, about 305 s, before giving up on the guest shutdown.
        for (int remaining = 300000; this.GetPowerState() != 0 && remaining >= 0; remaining -= 5000)
        {
            System.Threading.Thread.Sleep(5000);
        }
        if (this.GetPowerState() != 0)
        {
            // Only a fixed 5 s pause follows the power-off request; its returned task is not
            // passed to WaitForTaskCompletion.
            Deployer.Context.Connection.GetService().PowerOffVM_Task(this.reference);
            System.Threading.Thread.Sleep(5000);
            AppLogger.Log(LookupStrings.Get(-865953365) + this.name + LookupStrings.Get(-865953348));
        }
        else
        {
            AppLogger.Log(LookupStrings.Get(-865953365) + this.name + LookupStrings.Get(-865953360));
        }
    }

    /// <summary>
    /// Logs on every call but only requests a power-on when the power state is 0; the returned task
    /// is not waited on.
    /// </summary>
    public void PowerOn()
    {
        AppLogger.Log(LookupStrings.Get(-865953340) + this.name);
        if (this.GetPowerState() == 0)
        {
            Deployer.Context.Connection.GetService().PowerOnVM_Task(this.reference, null);
        }
    }

    /// <summary>
    /// Maps the looked-up power state text to 0, 2 or 1 by exact, case-sensitive match and returns
    /// -1 for any other value; the rest of this class compares against these codes.
    /// </summary>
    public int GetPowerState()
    {
        string state = Deployer.Context.PropertyService.GetPropertyValue(this.reference, LookupStrings.Get(-865958918)).ToString();
        if (Operators.CompareString(state, LookupStrings.Get(-865958883), false) == 0)
        {
            return 0;
        }
        if (Operators.CompareString(state, LookupStrings.Get(-865958868), false) == 0)
        {
            return 2;
        }
        if (Operators.CompareString(state, LookupStrings.Get(-865958852), false) == 0)
        {
            return 1;
        }
        return -1;
    }

    /// <summary>
    /// Keeps the names of files whose layout type exactly equals one of six looked-up types, in the
    /// order the property lists them.
    /// </summary>
    public string[] GetVmFileNames()
    {
        ArrayList files = new ArrayList();
        foreach (VirtualMachineFileLayoutExFileInfo file in (IEnumerable)Deployer.Context.PropertyService.GetPropertyValue(this.reference, LookupStrings.Get(-865953319)))
        {
            string type = file.type;
            if (Operators.CompareString(type, LookupStrings.Get(-865953307), false) == 0
                || Operators.CompareString(type, LookupStrings.Get(-865953288), false) == 0
                || Operators.CompareString(type, LookupStrings.Get(-865953273), false) == 0
                || Operators.CompareString(type, LookupStrings.Get(-865953264), false) == 0
                || Operators.CompareString(type, LookupStrings.Get(-865953219), false) == 0
                || Operators.CompareString(type, LookupStrings.Get(-865953210), false) == 0)
            {
                files.Add(file.name);
            }
        }
        return (string[])files.ToArray(typeof(string));
    }

    public string[] GetSnapshotFileNames()
    {
        ArrayList files = new ArrayList();
        string[] listedFiles = (string[])Deployer.Context.PropertyService.GetPropertyValue(this.reference, LookupStrings.Get(-865953190));
        string mainFile = Conversions.ToString(Deployer.Context.PropertyService.GetPropertyValue(this.reference, LookupStrings.Get(-865953182)));
        // The directory is everything before the last '/': for a main file "[d] m/x" it is "[d]
        // m"; a path without '/' makes LastIndexOf return -1 and Substring throw.
        string directory = mainFile.Substring(0, mainFile.LastIndexOf('/'));
        files.Add(mainFile);
        foreach (string listedFile in listedFiles)
        {
            // Each listed name is prefixed with the main file's directory and a looked-up
            // separator.
            files.Add(directory + LookupStrings.Get(-865959707) + listedFile);
        }
        VirtualMachineFileLayoutSnapshotLayout[] layouts = (VirtualMachineFileLayoutSnapshotLayout[])Deployer.Context.PropertyService.GetPropertyValue(this.reference, LookupStrings.Get(-865953152));
        foreach (VirtualMachineFileLayoutSnapshotLayout layout in layouts)
        {
            foreach (string snapshotFile in layout.snapshotFile)
            {
                // Only snapshot files ending in one looked-up suffix are kept; others in the
                // layout are skipped.
                if (snapshotFile.EndsWith(LookupStrings.Get(-865953106)))
                {
                    files.Add(snapshotFile);
                }
            }
        }
        return (string[])files.ToArray(typeof(string));
    }

    /// <summary>
    /// Used for API version 4 and above; keeps files of two looked-up types in property order,
    /// which GetDiskFiles later reads in pairs.
    /// </summary>
    private string[] GetDiskFilesFromLayoutEx()
    {
        ArrayList files = new ArrayList();
        foreach (VirtualMachineFileLayoutExFileInfo file in (IEnumerable)Deployer.Context.PropertyService.GetPropertyValue(this.reference, LookupStrings.Get(-865953319)))
        {
            string type = file.type;
            if (Operators.CompareString(type, LookupStrings.Get(-865953118), false) == 0 || Operators.CompareString(type, LookupStrings.Get(-865953079), false) == 0)
            {
                files.Add(file.name);
            }
        }
        return (string[])files.ToArray(typeof(string));
    }

    /// <summary>
    /// Used below API version 4: for every disk file it downloads that file, reads an extent file
    /// name from it and lists the disk file followed by its extent file, giving the pairs
    /// GetDiskFiles expects.
    /// </summary>
    private string[] GetDiskFilesFromLayout()
    {
        ArrayList files = new ArrayList();
        VirtualMachineFileLayoutDiskLayout[] disks = (VirtualMachineFileLayoutDiskLayout[])Deployer.Context.PropertyService.GetPropertyValue(this.reference, LookupStrings.Get(-865953064));
        foreach (VirtualMachineFileLayoutDiskLayout disk in disks)
        {
            foreach (string diskFile in disk.diskFile)
            {
                files.Add(diskFile);
                // The datastore name starts one character after the first marker and is
                // IndexOf(second marker) - 1 characters long, which is exactly the text between
                // them when the first marker is at index 0; the path starts two characters after
                // the second marker.
                string datastore = ArgEncoder.Encode(diskFile.Substring(diskFile.IndexOf(LookupStrings.Get(-865959156)) + 1, diskFile.IndexOf(LookupStrings.Get(-865959164)) - 1));
                string path = ArgEncoder.Encode(diskFile.Substring(diskFile.IndexOf(LookupStrings.Get(-865959164)) + 2));
                string datacenter = ArgEncoder.Encode(HostResolver.Resolve(this.reference));
                // The local copy is named after the part following the last separator and is
                // placed under the application's base directory.
                string localName = diskFile.Substring(diskFile.LastIndexOf(LookupStrings.Get(-865959707)) + 1);
                string url = string.Concat(new string[]
                {
                    Deployer.Context.Connection.Url.Replace(LookupStrings.Get(-865959491), LookupStrings.Get(-865959497)),
                    LookupStrings.Get(-865959707),
                    path,
                    LookupStrings.Get(-865959478),
                    datacenter,
                    LookupStrings.Get(-865959461),
                    datastore
                });
                string localPath = AppDomain.CurrentDomain.BaseDirectory + LookupStrings.Get(-865955952) + localName;
                using (System.Net.WebClient client = new System.Net.WebClient())
                {
                    // The download authenticates with the connection's own user name and password.
                    client.Credentials = new System.Net.NetworkCredential(Deployer.Context.Connection.UserName, Deployer.Context.Connection.Password);
                    client.DownloadFile(url, localPath);
                }
                FileProcessor descriptor = new FileProcessor(localPath);
                string extentFile = descriptor.ReadExtentFileName();
                // The extent name is joined to the disk file's directory, including its trailing
                // separator, so both files share one folder.
                files.Add(diskFile.Substring(0, diskFile.LastIndexOf(LookupStrings.Get(-865959707)) + 1) + extentFile);
                // The local copy is only needed to read the extent name and is deleted right
                // after.
                System.IO.File.Delete(localPath);
            }
        }
        return (string[])files.ToArray(typeof(string));
    }

    /// <summary>
    /// Returns disk file names for the disks whose first file is in diskFiles, or for every disk
    /// when diskFiles is empty.
    /// </summary>
    public string[] GetDiskFiles(List<string> diskFiles)
    {
        string[] files;
        // Only the first character of the API version string is read: "4.1" gives 4 and picks the
        // layout-ex list, a first digit below 4 picks the download-based one.
        if (Conversion.Val(Deployer.Context.Connection.GetServiceContent().about.apiVersion[0]) >= 4)
        {
            files = this.GetDiskFilesFromLayoutEx();
        }
        else
        {
            files = this.GetDiskFilesFromLayout();
        }

        List<string> selectedFiles = new List<string>();
        List<int> selectedKeys = new List<int>();
        foreach (VirtualMachineFileLayoutDiskLayout disk in (IEnumerable)Deployer.Context.PropertyService.GetPropertyValue(this.reference, LookupStrings.Get(-865953064)))
        {
            // The non-short-circuit | evaluates both sides; an empty diskFiles selects every disk,
            // and each selected disk contributes all its files and its key.
            if (diskFiles.Contains(disk.diskFile[0]) | diskFiles.Count == 0)
            {
                selectedFiles.AddRange(disk.diskFile);
                selectedKeys.Add(disk.key);
            }
        }

        foreach (VirtualDevice device in (IEnumerable)Deployer.Context.PropertyService.GetPropertyValue(this.reference, LookupStrings.Get(-865958742)))
        {
            if (device is VirtualDisk && selectedKeys.Contains(device.key))
            {
                // checked makes an overflowing sum throw OverflowException instead of wrapping.
                this.totalDiskCapacity = checked(this.totalDiskCapacity + ((VirtualDisk)device).capacityInKB);
                object backing = device.backing;
                // Late binding looks up a member of the backing by its looked-up name, so a
                // backing type without that member makes the call throw at run time.
                object backingFile = NewLateBinding.LateGet(backing, null, LookupStrings.Get(-865958836), new object[0], null, null, null);
                object[] arguments = new object[] { LookupStrings.Get(-865958830) };
                // AndObject evaluates both sides, so the power state is read for every selected
                // disk; when the late-bound call returns true and the state is 2, the disk is
                // rejected with fault code 9 and a value read from its backing.
                if (Conversions.ToBoolean(Operators.AndObject(NewLateBinding.LateGet(backingFile, null, LookupStrings.Get(-865958819), arguments, null, null, null), this.GetPowerState() == 2)))
                {
                    throw new ApiFaultException(9, Conversions.ToString(NewLateBinding.LateGet(backing, null, LookupStrings.Get(-865958711), new object[0], null, null, null)));
                }
            }
        }

        // With no filter the full list is returned unchanged.
        if (diskFiles.Count == 0)
        {
            return files;
        }
        List<string> result = new List<string>();
        // The list is read in pairs of a disk file and the file after it: with files [d1, e1, d2,
        // e2] and selectedFiles [d2] the result is [d2, e2]; a pair is added once for each
        // matching entry in selectedFiles.
        for (int fileIndex = 0; fileIndex <= files.Length - 1; fileIndex = fileIndex + 2)
        {
            for (int selectedIndex = 0; selectedIndex <= selectedFiles.Count - 1; selectedIndex = selectedIndex + 1)
            {
                if (Operators.CompareString(files[fileIndex], selectedFiles[selectedIndex], false) == 0)
                {
                    result.Add(files[fileIndex]);
                    result.Add(files[fileIndex + 1]);
                }
            }
        }
        return result.ToArray();
    }
}
