/*
 * Base for loaders that collect the types defined in every assembly file found under a set of
 * directories. LoadAllClasses reads each file reflection-only to learn its identity and reuses a
 * domain assembly with the same full name before loading the file for execution. LoadFile loads a
 * single file directly. Type-load failures are logged and that file's types are left out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using WelmeRen.Util;

namespace WelmeRen.ClassLoader {
    /// <summary>
    /// This class should implement a class loader
    /// </summary>
    public abstract class ClassLoader {
        private DirectoryManager dirManager;


        #region Constructors
        /// <summary>
        /// The extension goes in without a dot, so dll yields the pattern *.dll.
        /// </summary>
        protected ClassLoader(string[] paths, string extension) {
            this.dirManager = new DirectoryManager(paths, extension);
        }


        #endregion Constructors
        #region Public Methods

        protected LinkedList<Type> LoadAllClasses() {
            LinkedList<Type> types = new LinkedList<Type>();

            // Reflection-only loads do not resolve dependencies by themselves; this handler
            // supplies them by display name. It is added once per loader, however many calls.
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -=
                new ResolveEventHandler(this.OnResolveAssembly);
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve +=
                new ResolveEventHandler(this.OnResolveAssembly);

            foreach(FileInfo fileName in this.dirManager.GetFilesPath()) {
                try {
                    // The reflection-only load serves only to get the full name for the comparison
                    // below, so a file whose identity is already in the domain is not loaded a
                    // second time.
                    Assembly assembly = Assembly.ReflectionOnlyLoadFrom(fileName.FullName);
                    // Try to get an already open assembly
                    bool assemblyLoaded = false;
                    foreach(Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) {
                        if(asm.FullName == assembly.FullName) {
                            assemblyLoaded = true;
                            assembly = asm;
                            break;
                        }
                    }
                    // Types come from the assembly already in the domain, so callers get the Type
                    // objects the domain already uses.
                    if(assemblyLoaded) {
                        foreach(Type type in assembly.GetTypes())
                            types.AddLast(type);
                        continue;
                    }

                    // Load new Assembly
                    assembly = Assembly.LoadFrom(fileName.FullName);
                    foreach(Type type in assembly.GetTypes()) {
                        types.AddLast(type);
                    }
                }
                catch(ReflectionTypeLoadException e) {
                    Logger.Error("Could not load assembly: " + fileName.FullName +
                        "\nReason: " + e);
                }
                catch(FileLoadException) {
                    Assembly assembly = Assembly.LoadFrom(fileName.FullName);
                    foreach(Type type in assembly.GetTypes()) {
                        types.AddLast(type);
                    }
                }
            }

            return types;
        }

        private Assembly OnResolveAssembly(object sender,ResolveEventArgs args) {
            Assembly assembly = Assembly.ReflectionOnlyLoad(args.Name);
            return assembly;
        }

        /// <summary>
        /// Loads one file for execution without the identity check. A ReflectionTypeLoadException
        /// is logged and yields an empty list.
        /// </summary>
        protected List<Type> LoadFile(string filename) {
            List<Type> types = new List<Type>(4);
            try {
                Type[] ltypes = Assembly.LoadFrom(filename).GetTypes();
                foreach(Type type in ltypes)
                    types.Add(type);
            }
            catch(ReflectionTypeLoadException e) {
                Logger.Error("Can not load : " + filename +
                    "\nReason: " + e);
            }
            return types;
        }

        #endregion Public Methods
    }

}
