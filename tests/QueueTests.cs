/*
 * Tests JobQueue, the list of render jobs held in a JobsDataSet and saved to an XML file. It
 * covers creation and reloading, migration of an older column layout, single and grouped adds,
 * batched saves, reordering, shadow copies of projects and watching the file. Each test starts
 * with Script.Start and uses queue/jobs.xml under Script.Folder; building a new JobQueue from that
 * file shows what was saved. Add and Job build single jobs, and Sources reads back the order of
 * the queue.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Threading;
using QuanoDor.SoltaDor;
using Xunit;

public class QueueTests
{
    public QueueTests()
    {
        Script.Start();
    }

    string JobsFile
    {
        get { return Path.Combine(Script.Folder, "queue", "jobs.xml"); }
    }

    /// <summary>
    /// Fills the long AddJob argument list with fixed values; the job reloads with StretchVideo
    /// true.
    /// </summary>
    JobsDataSet.JobsRow Add(JobQueue queue, string source)
    {
        return queue.AddJob(source, "out.avi", "Replace", Script.Avi, "NTSC DV", "Entire Project", false, true, "", "", "");
    }

    /// <summary>
    /// An item array for the object[] overloads of AddJob and InsertJob; the last value is the
    /// guid, so tests can pass an empty or duplicate one.
    /// </summary>
    static object[] Job(string source, string guid)
    {
        return new object[] { "d", source, "o", "Replace", Script.Avi, "PAL DV", "", "", "", "", true, false, guid };
    }

    [Fact]
    public void QueueFileIsCreatedSavedOnEachEditAndLoaded()
    {
        // Constructing the queue with a path creates the file at once.
        JobQueue queue = new JobQueue(JobsFile);
        Assert.True(File.Exists(JobsFile));
        Add(queue, "a.veg");

        // Each edit is saved, so a fresh queue built from the file sees the job.
        JobQueue reloaded = new JobQueue(JobsFile);
        Assert.Equal(1, reloaded.QueueLength);
        Assert.Equal("a.veg", reloaded.GetJob(0).Source);
        Assert.True(reloaded.GetJob(0).StretchVideo);

        // A queue with no file ignores ShadowCopy, which reads back false.
        JobQueue memory = new JobQueue();
        Add(memory, "b.veg");
        memory.ShadowCopy = true;
        Assert.Equal(1, memory.QueueLength);
        Assert.False(memory.ShadowCopy);
    }

    [Fact]
    public void OldLayoutJobsFileIsMigratedAndSavedAnew()
    {
        DataSet old = new DataSet("JobsDataSet");
        DataTable jobs = old.Tables.Add("Jobs");
        foreach (string name in new string[] { "ProjectFile", "OutputFile", "Renderer", "Template", "SelectionName", "LeaderLength", "JobGuid" })
            jobs.Columns.Add(name, typeof(string));
        foreach (string name in new string[] { "IncludeMarkers", "StretchVideo", "InsertLeader" })
            jobs.Columns.Add(name, typeof(bool));
        jobs.Rows.Add("p.veg", "p.avi", Script.Avi, "NTSC DV", "Intro", "5", "g1", true, false, true);
        jobs.Rows.Add("q.veg", "q.avi", Script.Avi, "PAL DV", "", "0", "g2", false, false, false);
        Directory.CreateDirectory(Path.GetDirectoryName(JobsFile));
        old.WriteXml(JobsFile, XmlWriteMode.WriteSchema);

        // Loading maps ProjectFile, OutputFile and SelectionName to Source, Output and Selection
        // and sets ReplaceMode to Replace; with InsertLeader true, LeaderLength 5 becomes a leader
        // string that the trailer repeats, while a row with InsertLeader false gets an empty
        // leader.
        JobQueue queue = new JobQueue(JobsFile);

        Assert.Equal(2, queue.QueueLength);
        JobsDataSet.JobsRow first = queue.GetJob(0);
        Assert.Equal(new object[] { "p.veg", "p.avi", "Intro", "Replace", "g1", true },
            new object[] { first.Source, first.Output, first.Selection, first.ReplaceMode, first.JobGuid, first.IncludeMarkers });
        Assert.Equal("Sony Solid Color<Black> | 5.0", first.Leader);
        Assert.Equal(first.Leader, first.Trailer);
        Assert.Equal("", queue.GetJob(1).Leader);
        // The file is rewritten in the new layout.
        Assert.Contains("<Source>p.veg</Source>", File.ReadAllText(JobsFile));
        Assert.Equal("q.veg", new JobQueue(JobsFile).GetJob(1).Source);
        // With the file locked exclusively, MigrateDataSet throws an IOException.
        using (File.Open(JobsFile, FileMode.Open, FileAccess.Read, FileShare.None))
            Assert.Throws<IOException>(() => queue.MigrateDataSet(new JobsDataSet(), JobsFile));
    }

    [Fact]
    public void JobsAreAddedInsertedAndAnnounced()
    {
        JobQueue queue = new JobQueue(JobsFile);
        ArrayList added = new ArrayList();
        queue.JobAdded += delegate(object sender, JobAddedEventArgs e) { added.Add(e); };

        Add(queue, "a.veg");
        // The empty guid is replaced by a new one, 36 characters long, the length of a hyphenated
        // Guid string.
        queue.AddJob(Job("b.veg", ""));
        // The guid copied from job 0 is replaced, so the inserted job gets a fresh guid.
        queue.InsertJob(1, Job("c.veg", queue.GetJob(0).JobGuid));

        Assert.Equal(new string[] { "a.veg", "c.veg", "b.veg" }, Sources(queue));
        Assert.NotEqual(queue.GetJob(0).JobGuid, queue.GetJob(1).JobGuid);
        Assert.Equal(36, queue.GetJob(2).JobGuid.Length);
        // Each single add raises JobAdded once.
        Assert.Equal(3, added.Count);
        Assert.Equal("c.veg", ((JobAddedEventArgs)added[2]).Job.Source);
        Assert.Equal(3, new JobQueue(JobsFile).QueueLength);
    }

    [Fact]
    public void DuplicateGuidGetsANewOne()
    {
        JobQueue queue = new JobQueue();
        queue.AddJob(Job("a.veg", "same"));
        queue.AddJob(Job("b.veg", "same"));
        Assert.Equal("same", queue.GetJob(0).JobGuid);
        // The first job keeps the guid, and the duplicate gets a new one.
        Assert.NotEqual("same", queue.GetJob(1).JobGuid);
    }

    [Fact]
    public void BatchSavesOnceAtEndEdit()
    {
        JobQueue queue = new JobQueue(JobsFile);
        int saves = 0;
        queue.QueueChanged += delegate { saves++; };
        // BeginEdit holds back saving; EndEdit saves once and raises QueueChanged once.
        queue.BeginEdit();
        Add(queue, "a.veg");
        Add(queue, "b.veg");
        Assert.Equal(0, new JobQueue(JobsFile).QueueLength);
        queue.EndEdit();
        Assert.Equal(1, saves);
        Assert.Equal(2, new JobQueue(JobsFile).QueueLength);
    }

    [Fact]
    public void PresetExpandsSourcesPairsAndRanges()
    {
        Script.Touch("media", "one.veg");
        Script.Touch("media", "sub", "two.veg");
        Script.Touch("media", "skip.txt");
        string pattern = Path.Combine(Script.Folder, "media", "*.veg");
        PresetsDataSet presets = new PresetsDataSet();
        DataRow preset = presets.Jobs.NewRow();
        // The sources are the pattern, an empty entry and x.veg; each template is a name followed
        // by its renderer in angle brackets, and the spaces around the names are trimmed.
        preset.ItemArray = new object[] { pattern + "||x.veg|", true, "o", "Replace",
            "NTSC DV<" + Script.Avi + ">|PAL DV <" + Script.Avi + "> ", " Intro |Outro", "", "", "", false, false };
        JobQueue queue = new JobQueue(JobsFile);
        ArrayList groups = new ArrayList();
        // Group events arrive with Job null.
        queue.JobAdded += delegate(object sender, JobAddedEventArgs e) { if (e.Job == null) groups.Add(e); };

        queue.AddJobPresetToQueue((PresetsDataSet.JobsRow)preset);

        // The pattern matches one.veg and sub/two.veg but not skip.txt, and x.veg makes 3 sources;
        // 3 sources × 2 templates × 2 selections = 12 jobs.
        Assert.Equal(3 * 2 * 2, queue.QueueLength);
        JobAddedEventArgs group = (JobAddedEventArgs)groups[0];
        Assert.Equal(JobAddedAction.GroupAdded, group.Action);
        Assert.Equal(12, group.Count);
        Assert.EndsWith("one.veg", queue.GetJob(0).Source);
        Assert.Equal(new string[] { "NTSC DV", "Intro" }, new string[] { queue.GetJob(0).Template, queue.GetJob(0).Selection });
        // Selection varies fastest, then template, then source: job 3 is one.veg with PAL DV and
        // Outro.
        Assert.Equal("PAL DV", queue.GetJob(3).Template);
        Assert.EndsWith("two.veg", queue.GetJob(4).Source);
        Assert.Equal("x.veg", queue.GetJob(11).Source);

        // With false where the preset held true, the same pattern adds only one job, so
        // sub/two.veg is not reached.
        queue.AddJobPresetToQueue(pattern, false, "o", "Replace", "NTSC DV<" + Script.Avi + ">", "", "", "", "", false, false);
        Assert.Equal(13, queue.QueueLength);
    }

    [Fact]
    public void StopWhileAddingAbortsTheGroup()
    {
        JobQueue queue = new JobQueue(JobsFile);
        JobAddedEventArgs group = null;
        // Stops the queue on the first single add and keeps the group event.
        queue.JobAdded += delegate(object sender, JobAddedEventArgs e)
        {
            if (e.Job != null)
                queue.Stop();
            else
                group = e;
        };

        queue.AddJobPresetToQueue("a.veg|b.veg", false, "o", "Replace", "NTSC DV<" + Script.Avi + ">", "", "", "", "", false, false);

        // The group is reported as aborted after one job, and that job was saved.
        Assert.Equal(JobAddedAction.GroupAborted, group.Action);
        Assert.Equal(1, group.Count);
        Assert.Equal(1, new JobQueue(JobsFile).QueueLength);
    }

    [Fact]
    public void JobsAreWorkedUpdatedTakenRestoredMovedAndRemoved()
    {
        JobQueue queue = new JobQueue(JobsFile);
        JobsDataSet.JobsRow a = Add(queue, "a.veg");
        Add(queue, "b.veg");
        Add(queue, "c.veg");

        queue.UpdateJob(a, "a2.veg", "o2", "Skip", Script.Wav, "t", "Outro", true, false, "l", "t", "e");
        // UpdateJob saves its changes.
        Assert.Equal("Skip", new JobQueue(JobsFile).GetJob(0).ReplaceMode);

        // GetNextJob removes the head job and returns it.
        JobsDataSet.JobsRow next = queue.GetNextJob();
        Assert.Equal("a2.veg", next.Source);
        Assert.Equal(new string[] { "b.veg", "c.veg" }, Sources(queue));
        // After two RestoreJob calls the file holds exactly three jobs with a2.veg at the head
        // again.
        queue.RestoreJob();
        queue.RestoreJob();
        Assert.Equal(new string[] { "a2.veg", "b.veg", "c.veg" }, Sources(new JobQueue(JobsFile)));

        queue.MoveJob(queue.GetJob(0), 2);
        Assert.Equal(new string[] { "b.veg", "c.veg", "a2.veg" }, Sources(queue));
        // An index past the end leaves the order unchanged.
        queue.MoveJob(queue.GetJob(2), 99);
        Assert.Equal(new string[] { "b.veg", "c.veg", "a2.veg" }, Sources(queue));
        queue.RemoveJob(queue.GetJob(1));
        Assert.Equal(new string[] { "b.veg", "a2.veg" }, Sources(new JobQueue(JobsFile)));
        // An index past the end returns null.
        Assert.Null(queue.GetJob(2));

        queue.GetNextJob();
        queue.GetNextJob();
        // Once the queue is empty, GetNextJob returns null.
        Assert.Null(queue.GetNextJob());
        Assert.Equal(0, queue.QueueLength);
    }

    [Fact]
    public void ShadowCopyOfAProjectIsUsedAndRemovedWithItsJob()
    {
        string project = Script.Touch("projects", "intro.veg");
        JobQueue queue = new JobQueue(JobsFile);
        queue.ShadowCopy = true;

        JobsDataSet.JobsRow job = Add(queue, project);
        JobsDataSet.JobsRow text = Add(queue, Script.Touch("notes.txt"));

        string copy = queue.GetSourceFilePath(job);
        // The copy sits beside jobs.xml, named with the project name, the job guid in brackets and
        // .veg; for the .txt job the source path itself is returned.
        Assert.Equal(Path.Combine(Path.GetDirectoryName(JobsFile), "intro[" + job.JobGuid + "].veg"), copy);
        Assert.True(File.Exists(copy));
        Assert.Equal(text.Source, queue.GetSourceFilePath(text));

        // The copy follows its job through MoveJob and is deleted by RemoveJob, while the original
        // project stays.
        queue.MoveJob(job, 2);
        Assert.Equal(copy, queue.GetSourceFilePath(queue.GetJob(1)));
        queue.RemoveJob(queue.GetJob(1));
        Assert.False(File.Exists(copy));
        Assert.True(File.Exists(project));
    }

    [Fact]
    public void OutsideWritesRaiseChangedButOwnSavesDoNot()
    {
        JobQueue queue = new JobQueue(JobsFile);
        int changes = 0;
        // Interlocked is used because the watcher's handler may run off the test thread while the
        // test polls the count.
        queue.Changed += delegate { Interlocked.Increment(ref changes); };
        queue.StartWatching();
        Assert.True(queue.IsWatching);

        // The queue's own save raises no Changed event, even after 2.5 seconds.
        Add(queue, "a.veg");
        Thread.Sleep(2500);
        Assert.Equal(0, changes);

        queue.PauseWatching();
        // While watching is paused, an outside write is not reported.
        File.AppendAllText(JobsFile, " ");
        Thread.Sleep(1500);
        Assert.Equal(0, changes);

        queue.ResumeWatching();
        File.AppendAllText(JobsFile, " ");
        // Polls for up to about 5 seconds for the outside write to be reported.
        for (int i = 0; i < 50 && changes == 0; i++)
            Thread.Sleep(100);
        Assert.NotEqual(0, changes);

        // Lets the watcher's handler finish before the watcher goes
        Thread.Sleep(1500);
        queue.StopWatching();
        Assert.False(queue.IsWatching);
    }

    /// <summary>
    /// Reads back the Source of each job in queue order.
    /// </summary>
    static string[] Sources(JobQueue queue)
    {
        string[] sources = new string[queue.QueueLength];
        for (int i = 0; i < sources.Length; i++)
            sources[i] = queue.GetJob(i).Source;
        return sources;
    }
}
