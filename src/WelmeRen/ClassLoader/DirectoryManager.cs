/*
 * Finds files matching one extension across a list of root directories, searching each tree with
 * subdirectories before the directory's own files. Static helpers give the standard bean
 * repository locations, a Beans folder beside the entry assembly's folder and one under the user's
 * documents, and report which of them exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace WelmeRen.ClassLoader {
    
    /// <summary>
    /// Collects the files with a given extension from a set of directories
    /// </summary>
    public class DirectoryManager {
        
        #region Attribute
        private string[] directoryPaths;
        private string pattern;

        #endregion Attribute

        #region Constructors
        /// <summary>
        /// The extension is given without a leading dot. A null directory list is allowed and
        /// yields no files.
        /// </summary>
        public DirectoryManager(string[] directoryPaths, string extension) {
            this.directoryPaths = directoryPaths;
            this.pattern = "*." + extension;
        }
        #endregion Constructors

        #region Properties
        public static string ApplicationBeansRepository {
            get {
                // Resolves to the Beans folder that is a sibling of the entry executable's folder,
                // so app/bin/x.exe gives app/Beans once GetFullPath collapses the .. segment.
                string applicationRepository = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                return Path.GetFullPath(applicationRepository + Path.DirectorySeparatorChar +
                        ".." + Path.DirectorySeparatorChar + "Beans");
            }
        }

        public static string PersonalRepository {
            get {
                // A WelmeRen.NET folder under the user's documents folder.
                return Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                        + Path.DirectorySeparatorChar + "WelmeRen.NET");
            }
        }

        /// <summary>
        /// The ComponentRepository of the current user. hardcoded
        /// </summary>
        public static string PersonalBeansRepository {
            get {
                return Path.GetFullPath(DirectoryManager.PersonalRepository + Path.DirectorySeparatorChar + "Beans");
            }
        }

        /// <summary>
        /// This function should be able to find the default beanrep.
        /// </summary>
        /// <returns>The existing bean repositories, or null if there is none</returns>
        public static string[] DefaultBeansRepositories() {
            // The application repository is checked before the personal one, and that order is
            // kept in the result.
            string[] possibilities = new string[] { ApplicationBeansRepository, PersonalBeansRepository };

            List<string> existingPossibilities = new List<string>();
            foreach(string possibility in possibilities)
                if(Directory.Exists(possibility))
                    existingPossibilities.Add(possibility);

            // Callers must handle null, not an empty array, when neither folder exists.
            return existingPossibilities.Count>0 ? existingPossibilities.ToArray() : null;
        }

        #endregion Properties

        #region Public Methods
        public FileInfo[] GetFilesPath() {
            ArrayList file = new ArrayList();

            if(this.directoryPaths != null) {
                foreach(string directoryPath in this.directoryPaths) {
                    this.FindRecursive(new DirectoryInfo(directoryPath), file);
                }
            }
            // Files from several roots are concatenated in root order, so a file reachable from
            // two overlapping roots appears twice.
            return (FileInfo[]) file.ToArray(typeof(FileInfo));
        }
        #endregion Public Methods

        /// <summary>
        /// Missing directories are skipped without error. Files are added after the recursion into
        /// subdirectories, so deeper files come before a directory's own.
        /// </summary>
        private void FindRecursive(DirectoryInfo directory, ArrayList path) {
            if(directory.Exists) {
                DirectoryInfo[] subdir = directory.GetDirectories();
                foreach(DirectoryInfo subd in subdir) {
                    this.FindRecursive(subd, path);
                }
                FileInfo[] files = directory.GetFiles(this.pattern);
                foreach(FileInfo file in files) {
                    path.Add(file);
                }
            }
        }
    }
}
