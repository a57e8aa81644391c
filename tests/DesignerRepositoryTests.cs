/*
 * Drives the designer's repository endpoints over HTTP against the shared example host. Each test
 * opens its own DesignerClient session and creates items with names unique to that test, because
 * the class fixture, and with it one repository, is shared by every test here. Results are checked
 * in three ways: through the server's listings by UIName, by reopening projects, and by looking at
 * the files under RepositoryFolder and WebReportDesignerConfig.BackupDirectory. Projects that must
 * be opened by another session are closed first, because an open project stays locked to its
 * session.
 */
using System.Net;
using System.Text;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.Tests.Support;
using evrilix.Reporting.Web.WebReportDesigner.Server;
using Newtonsoft.Json.Linq;
using Xunit;

namespace evrilix.Reporting.Web.Tests;

/// <summary>
/// The designer's repository, its project open/save/close and the automatic backups (D2, D3, D4) through the
/// example host's file-system repository.
/// </summary>
public class DesignerRepositoryTests : IClassFixture<ExampleHost>
{
    // A 1x1 pixel PNG.
    private static readonly byte[] Png = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

    /// <summary>
    /// The class-wide fixture: the source of sessions and of the folder where the repository keeps
    /// its files.
    /// </summary>
    private readonly ExampleHost _host;

    public DesignerRepositoryTests(ExampleHost host)
    {
        _host = host;
    }

    /// <summary>
    /// Projects each listing entry to its UIName so that listings can be compared as plain name
    /// sequences.
    /// </summary>
    private static IEnumerable<string> Names(JArray items) => items.Select(i => (string)i["UIName"]);

    [Fact]
    public async Task ItemsAreCreatedRenamedCopiedMovedAndDeleted()
    {
        var designer = await DesignerClient.StartAsync(_host);
        // The id comes back as a repository URI whose id sits in braces; the backup test later
        // strips this prefix and the closing brace.
        string project = await designer.CreateProjectAsync("R-Alpha");
        Assert.StartsWith("repository://{", project);
        // CreateNewFolder answers only with a bool, so the new folder's id has to be looked up by
        // name afterwards.
        Assert.True((bool)await designer.GetJsonAsync("CreateNewFolder", new { newFolderName = "R-Folder", parentFolderId = "", merge = false }));
        string folder = await designer.FindIdAsync("R-Folder");

        // The posted body is null, so no other items take part; the rename stays in the root with
        // merging off.
        Assert.True((bool)await designer.PostJsonAsync("RenameRepositoryItem", null,
            new { repositoryItemNewName = "R-Beta", repositoryItemInternalID = project, parentFolderId = "", merge = false }));
        Assert.Contains("R-Beta", Names(await designer.ListAsync()));
        // The active-item lookup by id reports the new name, so the rename kept the item's id.
        Assert.Equal("R-Beta", (string)(await designer.GetJsonAsync("GetActiveRepositoryItemInformation", new { defaultProjectId = project }))["UIName"]);

        // The project is copied and then moved into the same folder. The folder then holds the
        // original and its copy under the same name, and the root holds neither.
        Assert.True((bool)await designer.PostJsonAsync("CopyRepositoryItemsToFolder", new[] { project }, new { folderId = folder }));
        Assert.True((bool)await designer.PostJsonAsync("MoveRepositoryItemsToFolder", new[] { project }, new { folderId = folder }));
        Assert.Equal(new[] { "R-Beta", "R-Beta" }, Names(await designer.ListAsync(folder)));
        Assert.DoesNotContain("R-Beta", Names(await designer.ListAsync()));

        Assert.True((bool)await designer.GetJsonAsync("CreateNewFolder", new { newFolderName = "R-Other", parentFolderId = "", merge = false }));
        string other = await designer.FindIdAsync("R-Other");
        // Asks what naming R-Other "R-Folder" in the root would clash with. The answer lists the
        // existing folder's id first and the renamed item's own id after it.
        var duplicates = (JArray)await designer.GetJsonAsync("CheckForMergeDuplicates", new { repositoryItemNewName = "R-Folder", repoItemId = other, parentId = "" });
        Assert.Equal(new[] { folder, other }, duplicates.Select(i => (string)i["InternalID"]));

        // Deleting the folder also removes both R-Beta projects inside it. The check below
        // confirms that no repository file still contains that name.
        Assert.True((bool)await designer.PostJsonAsync("DeleteItems", new[] { folder }));
        // DeleteProjects is given a folder id here, and it accepts it just as DeleteItems did.
        Assert.True((bool)await designer.PostJsonAsync("DeleteProjects", new[] { other }));
        Assert.DoesNotContain(Directory.GetFiles(_host.RepositoryFolder), f => File.ReadAllText(f).Contains("R-Beta"));
        Assert.DoesNotContain("R-Other", Names(await designer.ListAsync()));
    }

    [Fact]
    public async Task NameClashesOnRenameAndMoveAndMovesIntoOwnSubfolders()
    {
        var designer = await DesignerClient.StartAsync(_host);
        Assert.True((bool)await designer.GetJsonAsync("CreateNewFolder", new { newFolderName = "R-Clash", parentFolderId = "", merge = false }));
        string clash = await designer.FindIdAsync("R-Clash");
        string one = await designer.CreateProjectAsync("R-One", parentFolderId: clash);
        string two = await designer.CreateProjectAsync("R-Two", parentFolderId: clash);
        // Renames R-Two to the name R-One already holds in the same folder. The item still gets
        // renamed, and one of the two ends up with the suffix " (1)". The listing is sorted
        // because which item gets the suffix is not asserted.
        Assert.True((bool)await designer.PostJsonAsync("RenameRepositoryItem", new[] { one },
            new { repositoryItemNewName = "R-One", repositoryItemInternalID = two, parentFolderId = clash, merge = false }));
        Assert.Equal(new[] { "R-One", "R-One (1)" }, Names(await designer.ListAsync(clash)).Order());

        // A folder clashing in the target is merged, and the items after it are moved all the same.
        Assert.True((bool)await designer.GetJsonAsync("CreateNewFolder", new { newFolderName = "R-Sub", parentFolderId = clash, merge = false }));
        // Puts R-Inner into the R-Sub nested in R-Clash, so that the root R-Sub created next
        // clashes with a folder that is not empty.
        await designer.CreateProjectAsync("R-Inner", parentFolderId: await designer.FindIdAsync("R-Sub", clash));
        Assert.True((bool)await designer.GetJsonAsync("CreateNewFolder", new { newFolderName = "R-Sub", parentFolderId = "", merge = false }));
        string sub = await designer.FindIdAsync("R-Sub");
        string loose = await designer.CreateProjectAsync("R-Loose");
        // Moves the root R-Sub and R-Loose together. R-Sub merges with the nested R-Sub, so
        // R-Clash lists one R-Sub, and R-Loose still arrives after the merge.
        Assert.True((bool)await designer.PostJsonAsync("MoveRepositoryItemsToFolder", new[] { sub, loose }, new { folderId = clash }));
        Assert.Equal(new[] { "R-Loose", "R-One", "R-One (1)", "R-Sub" }, Names(await designer.ListAsync(clash)).Order());
        // Listing by the moved folder's id shows R-Inner, the project of the folder it merged
        // with.
        Assert.Equal(new[] { "R-Inner" }, Names(await designer.ListAsync(sub)));

        // A folder is not moved into itself or into one of its subfolders.
        Assert.False((bool)await designer.PostJsonAsync("MoveRepositoryItemsToFolder", new[] { clash }, new { folderId = clash }));
        // By now sub lies inside R-Clash, so this target is a subfolder of the folder being moved
        // and the move is refused as well.
        Assert.False((bool)await designer.PostJsonAsync("MoveRepositoryItemsToFolder", new[] { clash }, new { folderId = sub }));
        // The refused moves left R-Clash in the root.
        Assert.Contains("R-Clash", Names(await designer.ListAsync()));
    }

    [Fact]
    public async Task FilesAndProjectsAreUploadedAndDownloaded()
    {
        var designer = await DesignerClient.StartAsync(_host);
        // UploadFile answers with the new item's id as a JSON string. The item is listed under the
        // image type filter, without its extension.
        string image = (string)await DesignerClient.ReadJsonAsync(await designer.PostFileAsync("UploadFile", "R-Logo.png", Png, new { parentId = "" }));
        Assert.Contains("R-Logo", Names(await designer.ListAsync("", "resource/image")));
        string base64 = (string)await designer.GetJsonAsync("GetItemBase64String", new { repositoryId = image });
        // The stored bytes come back as base64 that starts like the Png constant's own text.
        Assert.StartsWith("iVBOR", base64);

        // A file that is neither a project nor a picture is copied into a folder.
        string pdf = (string)await DesignerClient.ReadJsonAsync(await designer.PostFileAsync("UploadFile", "R-Doc.pdf", Encoding.ASCII.GetBytes("%PDF-1.4\n%%EOF\n"), new { parentId = "" }));
        Assert.True((bool)await designer.GetJsonAsync("CreateNewFolder", new { newFolderName = "R-Files", parentFolderId = "", merge = false }));
        string files = await designer.FindIdAsync("R-Files");
        Assert.True((bool)await designer.PostJsonAsync("CopyRepositoryItemsToFolder", new[] { pdf }, new { folderId = files }));
        Assert.Equal(new[] { "R-Doc" }, Names(await designer.ListAsync(files, "repos/file/pdf")));

        string project = await designer.CreateProjectAsync("R-Download");
        await designer.OpenAsync(project);
        // The layer added here gives the project content whose InternalId can be searched for
        // after the round trip.
        var layer = await designer.GetJsonAsync("AddDefaultLayer");
        await designer.GetJsonAsync("SaveProject");
        var download = await designer.PostAsync("DownloadFile", null, new { repositoryId = project });
        Assert.Equal(HttpStatusCode.OK, download.StatusCode);
        // X-Filename carries the file name as base64 of its UTF-8 bytes. The name starts with the
        // project name and keeps an extension.
        string fileName = Encoding.UTF8.GetString(Convert.FromBase64String(download.Headers.GetValues("X-Filename").Single()));
        Assert.StartsWith("R-Download.", fileName);
        byte[] content = await download.Content.ReadAsByteArrayAsync();

        // The upload reuses the downloaded extension with a new name, so the listing shows the
        // uploaded copy under R-Uploaded.
        string uploaded = (string)await DesignerClient.ReadJsonAsync(await designer.PostFileAsync("UploadProject", "R-Uploaded" + Path.GetExtension(fileName), content, new { parentId = "" }));
        Assert.Contains("R-Uploaded", Names(await designer.ListAsync()));
        await designer.OpenAsync(uploaded);
        // The layer id survives download and upload, so the project's content went through intact.
        Assert.Contains((string)layer["InternalId"], (await designer.GetJsonAsync("GetLayers")).ToString());
    }

    [Fact]
    public async Task OpenProjectIsLockedForOtherSessionsUntilClosedOrForceUnlocked()
    {
        var first = await DesignerClient.StartAsync(_host);
        var second = await DesignerClient.StartAsync(_host);
        Assert.True((bool)await first.GetJsonAsync("CreateNewFolder", new { newFolderName = "R-Locks", parentFolderId = "", merge = false }));
        string folder = await first.FindIdAsync("R-Locks");
        string project = await first.CreateProjectAsync("R-Locked", parentFolderId: folder);

        await first.OpenAsync(project);
        // While first holds the project open, second sees it as locked by name, both by the
        // project's id and through the folder that contains it.
        Assert.Equal(new[] { "R-Locked" }, (await second.PostJsonAsync("GetLockedRepositoryItems", new[] { project })).Values<string>());
        Assert.Equal(new[] { "R-Locked" }, (await second.PostJsonAsync("AnyFolderContainsLockedRepositoryItems", new[] { folder })).Values<string>());
        // Loading a locked project from another session answers 409 Conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await second.GetAsync("LoadListLabelRepositoryProject", new { repositoryItemID = project })).StatusCode);

        // Closing releases the lock, so second's query comes back empty and second can open the
        // project.
        Assert.True((bool)await first.GetJsonAsync("CloseListLabelRepositoryProject"));
        Assert.Empty(await second.PostJsonAsync("GetLockedRepositoryItems", new[] { project }));
        await second.OpenAsync(project);

        // The lock now belongs to second, so first is refused in the same way.
        Assert.Equal(HttpStatusCode.Conflict, (await first.GetAsync("LoadListLabelRepositoryProject", new { repositoryItemID = project })).StatusCode);
        // Force-unlocking removes second's lock, and first can open the project again.
        Assert.True((bool)await first.GetJsonAsync("ForceUnlockRepositoryItem", new { repositoryItemID = project }));
        await first.OpenAsync(project);
    }

    [Fact]
    public async Task SavedChangesAreThereOnTheNextLoadAndSaveAsWritesACopy()
    {
        var designer = await DesignerClient.StartAsync(_host);
        string project = await designer.CreateProjectAsync("R-Save");
        await designer.OpenAsync(project);
        var layer = await designer.GetJsonAsync("AddDefaultLayer");
        Assert.True((bool)await designer.GetJsonAsync("SaveProject"));
        // SaveProjectAs answers with the copy's id. With overwrite off, the copy goes into the
        // root under its own name.
        string copy = (string)await designer.GetJsonAsync("SaveProjectAs", new { projectName = "R-SaveCopy", parentId = "", overwrite = false });
        // Closing releases the lock; otherwise the new session below would get a Conflict on
        // opening.
        Assert.True((bool)await designer.GetJsonAsync("CloseListLabelRepositoryProject"));

        // A new session proves that the layer was stored in the repository and not only in the
        // first session's memory.
        var fresh = await DesignerClient.StartAsync(_host);
        foreach (string id in new[] { project, copy })
        {
            await fresh.OpenAsync(id);
            Assert.Contains((string)layer["InternalId"], (await fresh.GetJsonAsync("GetLayers")).ToString());
        }
        Assert.Contains("R-SaveCopy", Names(await fresh.ListAsync()));
    }

    [Fact]
    public async Task ProjectWithBrokenFormulaIsRefusedUnlessErrorsAreAccepted()
    {
        var designer = await DesignerClient.StartAsync(_host);
        string project = await designer.CreateProjectAsync("R-Broken");
        await designer.OpenAsync(project);
        // Creates a text object from a rectangle given as strings; its InternalId is where the
        // paragraph below goes.
        var text = await designer.PostJsonAsync("CreateNewObject", new PropertyRect { Width = "50000", Height = "5000" }, new { objectType = "ObjectText" });
        // "1 + 2" is a valid formula, so the first load below reports no expression errors.
        await designer.GetJsonAsync("AddNewParagraph", new { objectID = (string)text["InternalId"], paragraphContent = "1 + 2" });
        await designer.GetJsonAsync("SaveProject");
        // A clean load answers 0.
        Assert.Equal(0, (int)await designer.GetJsonAsync("LoadListLabelRepositoryProject", new { repositoryItemID = project }));
        Assert.False((bool)await designer.GetJsonAsync("GetHasExpressionErrorsForCurrentProject"));
        await designer.GetJsonAsync("CloseListLabelRepositoryProject");

        // The stored formula is broken behind the designer's back, in the example repository's content file.
        string file = Path.Combine(_host.RepositoryFolder, Uri.EscapeDataString(project) + ".content");
        // The project is stored as the escaped id plus ".content". Replacing the quoted formula
        // with "1 + " leaves it incomplete without going through the designer.
        File.WriteAllText(file, File.ReadAllText(file).Replace("\"1 + 2\"", "\"1 + \""));

        // A load that finds expression errors answers 2 and refuses the project. Its single error
        // carries the broken text and a non-empty message.
        Assert.Equal(2, (int)await designer.GetJsonAsync("LoadListLabelRepositoryProject", new { repositoryItemID = project }));
        var error = (await designer.GetJsonAsync("GetExpressionErrorList")).Single();
        Assert.Equal("1 + ", (string)error["Contents"]);
        Assert.False(string.IsNullOrEmpty((string)error["ErrorText"]));
        // The refused load took no lock on the project.
        Assert.Empty(await designer.PostJsonAsync("GetLockedRepositoryItems", new[] { project }));

        // Loading with expression errors accepted answers 1, and the current project now reports
        // errors.
        Assert.Equal(1, (int)await designer.GetJsonAsync("LoadListLabelRepositoryProjectWithExpressionErrors", new { repositoryItemID = project }));
        Assert.True((bool)await designer.GetJsonAsync("GetHasExpressionErrorsForCurrentProject"));
    }

    [Fact]
    public async Task BackupIsOfferedToTheRestoreTokenRestoredAndRemoved()
    {
        var first = await DesignerClient.StartAsync(_host);
        string project = await first.CreateProjectAsync("R-Backup");
        string other = await first.CreateProjectAsync("R-Other-Open");
        await first.OpenAsync(project);
        var layer = await first.GetJsonAsync("AddDefaultLayer");
        Assert.True((bool)await first.GetJsonAsync("CreateBackup"));
        string projectId = project.Substring("repository://{".Length).TrimEnd('}');
        // A backup file is named after the session's restore token, an underscore and the bare
        // project id.
        string backup = Path.Combine(WebReportDesignerConfig.BackupDirectory, first.RestoreToken + "_" + projectId);
        Assert.True(File.Exists(backup));

        // The first session goes on with another project; a session with the same restore token is offered the backup.
        await first.OpenAsync(other);
        Assert.True((bool)await first.GetJsonAsync("CreateBackup"));
        // A session started with first's restore token gets the offered backups in its Init
        // answer. Single() shows that the backup just written for the other project is not among
        // them while first holds that project open.
        var second = await DesignerClient.StartAsync(_host, first.RestoreToken);
        var offered = (JArray)second.Init["BackupFiles"];
        Assert.Equal(projectId, (string)offered.Single()["ProjectID"]);
        Assert.Equal("R-Backup", (string)offered.Single()["ProjectName"]);

        // Restoring writes the backup as a new project named R-Restored, which has the layer added
        // before the first backup.
        Assert.True((bool)await second.GetJsonAsync("RestoreAutoBackupFile", new { projectID = projectId, newFileName = "R-Restored" }));
        await second.OpenByNameAsync("R-Restored");
        Assert.Contains((string)layer["InternalId"], (await second.GetJsonAsync("GetLayers")).ToString());

        // Removing a backup deletes its file.
        Assert.True((bool)await second.GetJsonAsync("RemoveAutoBackupFile", new { projectID = projectId }));
        Assert.False(File.Exists(backup));

        // RemoveAllAutoBackupFiles keeps the backup of a project a running session of the token has open.
        string otherBackup = Path.Combine(WebReportDesignerConfig.BackupDirectory, first.RestoreToken + "_" + other.Substring(14).TrimEnd('}'));
        // Backs up R-Backup again and then switches back to other, so R-Backup is no longer open
        // when all backups are removed.
        await first.OpenAsync(project);
        Assert.True((bool)await first.GetJsonAsync("CreateBackup"));
        await first.OpenAsync(other);
        Assert.True((bool)await second.GetJsonAsync("RemoveAllAutoBackupFiles"));
        Assert.False(File.Exists(backup));
        Assert.True(File.Exists(otherBackup));
        // Deletes the kept backup so that it is not offered to later sessions of this token.
        File.Delete(otherBackup);
    }
}
