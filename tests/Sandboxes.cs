/*
 * Creates a repository folder and sandbox folders under one new temporary folder, each described
 * by a JSON file serialised from anonymous objects. Write then places file content inside a
 * sandbox.
 */
using System;
using System.IO;
using System.Text.Json;

namespace com.ibm.team.filesystem.ui.tests
{
    /// <summary>A repository folder and sandboxes in a new temporary folder.</summary>
    public class Sandboxes
    {
        /// <summary>
        /// A new GUID for each instance gives every test its own folder.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "pc-" + Guid.NewGuid().ToString("N"));

        public string Repository(object content)
        {
            string repository = Path.Combine(Folder, "repo");
            Directory.CreateDirectory(repository);
            File.WriteAllText(Path.Combine(repository, "repository.json"), JsonSerializer.Serialize(content));
            return repository;
        }

        public string Sandbox(string name, string workspace, string[] shared, string[] loaded)
        {
            string sandbox = Path.Combine(Folder, name);
            Directory.CreateDirectory(sandbox);
            // The repository is given as the relative path ../repo, so a sandbox only finds it
            // when the sandbox sits directly in Folder beside repo.
            File.WriteAllText(Path.Combine(sandbox, ".sandbox.json"), JsonSerializer.Serialize(new { repository = "../repo", workspace, shared, loaded }));
            return sandbox;
        }

        public void Write(string sandbox, string path, string content)
        {
            string file = Path.Combine(sandbox, path);
            // Creates any missing parent folders first, so nested paths such as b/new.txt can be
            // written.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
        }
    }
}
