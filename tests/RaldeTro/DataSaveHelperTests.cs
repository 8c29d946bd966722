/*
 * Exercises DataSaveHelper's record store in a JSON file under a fresh temporary folder. It covers
 * insert, query, update and delete by id, per-user listing newest first with an optional limit,
 * lookup by offline task id, and the gallery's keyword filter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RaldeTro.Common;
using Xunit;
using static RaldeTro.Common.DataSaveHelper;

namespace Tests.RaldeTro
{
    public class DataSaveHelperTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder, which
        /// Dispose removes.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "store-" + Guid.NewGuid().ToString("N"));
        private readonly string storePath;

        public DataSaveHelperTests()
        {
            // The data subfolder is never created here, so the store itself has to create it.
            storePath = Path.Combine(folder, "data", "records.json");
        }

        public void Dispose()
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        private DataSaveHelper NewStore()
        {
            DataSaveHelper store = new DataSaveHelper(storePath);
            store.Init();
            return store;
        }

        /// <summary>
        /// TextRevArray holds the user at index 0, which ReadSpecialUserTable filters on, and the
        /// offline task id at index 2, which GetOneByNonRealTimeId matches. Index 1 is a fresh GUID
        /// for each record.
        /// </summary>
        private static TableParam Record(string user, string title, DateTime lastAccess, string nonRealTimeId = "0")
        {
            return new TableParam
            {
                TitleName = title,
                LastAccessTime = lastAccess,
                RoleInfo = new List<UserInfo>(),
                TextRevArray = new List<string> { user, Guid.NewGuid().ToString(), nonRealTimeId, "-1", "0", "-1" },
            };
        }

        [Fact]
        public void RecordIsSavedReadBackUpdatedAndDeleted()
        {
            TableParam record = Record("u1", "20240314_090500", new DateTime(2024, 3, 14, 9, 5, 0));
            record.MulitModeUsed = 1;
            record.RoleInfo.Add(new UserInfo { User = "Speaker 1", UserColor = 2, IsSelect = true });
            // Every step uses a new helper on the same path, so each result is read back from the
            // file rather than from one instance's memory.
            long id = NewStore().InsertValue(record);

            TableParam read = NewStore().QueryValue(id);
            Assert.Equal("20240314_090500", read.TitleName);
            Assert.Equal(1, read.MulitModeUsed);
            Assert.Equal("Speaker 1", read.RoleInfo.Single().User);
            Assert.Equal(record.TextRevArray, read.TextRevArray);

            // Rename and re-speaker, as the window does before UpdateValue.
            read.TitleName = "Weekly meeting";
            read.RoleInfo[0].User = "Alice";
            NewStore().UpdateValue(read);
            // A limit of 0 returns all of the user's records.
            TableParam updated = NewStore().ReadSpecialUserTable("u1", 0).Single();
            Assert.Equal("Weekly meeting", updated.TitleName);
            Assert.Equal("Alice", updated.RoleInfo[0].User);

            // Delete reports true for an existing id. Afterwards the user's list is empty and
            // QueryValue returns null rather than throwing.
            Assert.True(NewStore().DeleteValueWithID(id));
            Assert.Empty(NewStore().ReadSpecialUserTable("u1", 0));
            Assert.Null(NewStore().QueryValue(id));
        }

        [Fact]
        public void UsersAreKeptApartNewestFirst()
        {
            DataSaveHelper store = NewStore();
            DateTime day = new DateTime(2024, 3, 14);
            // The records are inserted out of time order, so the expected order proves they are
            // sorted by LastAccessTime, not by insertion or id.
            long oldest = store.InsertValue(Record("u1", "a", day.AddHours(1)));
            long newest = store.InsertValue(Record("u1", "b", day.AddHours(3)));
            long middle = store.InsertValue(Record("u1", "c", day.AddHours(2)));
            long other = store.InsertValue(Record("u2", "d", day.AddHours(4)));

            Assert.Equal(new[] { newest, middle, oldest }, store.ReadSpecialUserTable("u1", 0).Select(a => a.Id));
            // A limit of 2 keeps only the two newest records.
            Assert.Equal(new[] { newest, middle }, store.ReadSpecialUserTable("u1", 2).Select(a => a.Id));
            Assert.Equal(new[] { other }, store.ReadSpecialUserTable("u2", 0).Select(a => a.Id));
            // DESC over the whole table mixes the users together but still lists newest first.
            Assert.Equal(new[] { other, newest, middle, oldest }, store.GetSortedTable("DESC").Select(a => a.Id));
        }

        [Fact]
        public void OfflineResultFindsItsRecord()
        {
            DataSaveHelper store = NewStore();
            long id = store.InsertValue(Record("u1", "a", DateTime.Now, "task-7"));

            Assert.Equal(id, store.GetOneByNonRealTimeId("task-7").Id);
            Assert.Null(store.GetOneByNonRealTimeId("task-8"));
        }

        [Theory]
        [InlineData("", true)]
        [InlineData("Weekly", true)]
        [InlineData("weekly", false)]
        [InlineData("Budget", true)]
        [InlineData("cost", true)]
        [InlineData("subject", false)]
        public void GalleryFilterMatchesTitleAndSummary(string key, bool hit)
        {
            // An empty key matches everything, and the title match is case-sensitive. The subject
            // and keywords of the serialized summary match, but "subject", which is a field name
            // in that JSON, does not.
            TableParam record = Record("u1", "Weekly meeting", DateTime.Now);
            record.SummaryData = JsonUtils.SummaryDataSerialize(new SummaryData { subject = "Budget", summary = "", keyWords = new List<string> { "cost" } });

            Assert.Equal(hit, record.ContainKey(key));
        }
    }
}
