using Opsive.Shared.Editor.Utility;
using Opsive.Shared.Utility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEditor;
using UnityEngine;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// Determines what should be displayed within the filter window.
    /// </summary>
    public class FilterWindowProvider : ScriptableObject
    {
        private const char c_NamespaceSeperatorChar = '.';
        private const string c_NamespaceSeperatorString = ".";
        private const string c_DoubleNamespaceSeperatorString = ".."; // Guard against mistakes in formatting in the element path.
        private const char c_PathSeperatorChar = '/';
        private const string c_PathSeperatorString = "/";
        /// <summary>
        /// Inserted after each folder separator in FullName. The item path "A/B/C" becomes "A/.B/C"
        /// and the folder "A/B" becomes "A/.B", so cutting an item's FullName at its last '/'
        /// yields its folder's FullName.
        /// </summary>
        private const string c_PathReplacementString = "/.";

        /// <summary>
        /// Namespace elements are trimmed of '.', so this becomes the folder "Codebase" that
        /// entries built from c_CodebasePrefixPath sit under.
        /// </summary>
        private const string c_CodebasePrefix = ".Codebase";
        public static char NamespaceSeperator { get { return c_NamespaceSeperatorChar; } }
        public static string CodebasePrefix { get { return c_CodebasePrefix; } }
        private const string c_CodebasePrefixPath = "Codebase/";

        /// <summary>
        /// Wrapper for managing a particular element within the filter window.
        /// </summary>
        public struct Element : IComparable<Element>
        {
            public string FullName;
            public string DisplayName;
            public object ActionObject;
            public Type BaseType;
            public int Order;
            /// <summary>
            /// SplitPath is taken before "/." is inserted, so it holds the plain segments.
            /// </summary>
            public string[] SplitPath;
            /// <summary>
            /// Index, ParentIndex, ChildCount and NestLevel stay zero until SortTree fills them.
            /// ParentIndex is -1 for top-level elements.
            /// </summary>
            public int Index;
            public int ParentIndex;
            public int ChildCount;
            public int NestLevel;
            public bool IsCodebase;

            public Element(string fullName, object actionObject, int order, bool isNamespace) : this(fullName, actionObject, null, order, isNamespace)
            {
            }

            /// <summary>
            /// ActionObject is null for folders and set for selectable items. This decides how
            /// FullName is built and whether SortTree registers the element as a parent.
            /// </summary>
            public Element(string fullName, object actionObject, Type baseType, int order, bool isNamespace, bool isCodebaseElement = false)
            {
                ActionObject = actionObject;
                BaseType = baseType;
                Order = order;

                // A trailing '/' is dropped first so it neither adds an empty SplitPath segment
                // nor shifts the last-separator split below.
                var path = fullName.TrimEnd(c_PathSeperatorChar);
                DisplayName = path.Replace(c_PathSeperatorChar, c_NamespaceSeperatorChar).Replace(c_DoubleNamespaceSeperatorString, c_NamespaceSeperatorString);
                // Namespace paths use '.' between parts and are turned into '/' paths, so
                // ".Codebase" becomes "Codebase" and "Codebase/A.B" becomes "Codebase/A/B".
                if (isNamespace) {
                    path = path.Trim(c_NamespaceSeperatorChar).Replace(c_NamespaceSeperatorChar, '/');
                }
                SplitPath = path.Split('/');

                // If the path contains a '/' then break up the path so it can be used for nested child paths.
                if (actionObject != null) {
                    int lastIndexPathSeperator = path.LastIndexOf(c_PathSeperatorChar);
                    if (lastIndexPathSeperator != -1) {
                        // Only the folder part gets "/."; the leaf keeps its plain name. "A/B/C"
                        // gives "A/.B" + "/C" = "A/.B/C".
                        string folderPath = path.Substring(0, lastIndexPathSeperator).Replace(c_PathSeperatorString, c_PathReplacementString);
                        string fileName = path.Substring(lastIndexPathSeperator);
                        FullName = folderPath + fileName;
                    } else {
                        FullName = path;
                    }
                } else {
                    // Folders get "/." at every separator, so "A/B" becomes "A/.B" and matches the
                    // folder part of its items.
                    FullName = path.Replace(c_PathSeperatorString, c_PathReplacementString);
                }

                IsCodebase = isCodebaseElement;
                Index = ParentIndex = ChildCount = NestLevel = 0;
            }

            /// <summary>
            /// Sorts the element entries.
            /// </summary>
            /// <param name="other">The element to compare against.</param>
            /// <returns>A positive value greater than zero means the target is greater than the specified element. A negative value means that it is less than
            /// the element. Zero means the values are the same.</returns>
            public int CompareTo(Element other)
            {
                // Lower Order always sorts first and FullName only breaks ties, so each Order
                // value forms its own block.
                if (Order != other.Order) {
                    return Order - other.Order;
                }
                return NumericComparer.Compare(FullName, other.FullName);
            }
        }

        /// <summary>
        /// Wrapper to hold the mapping between a BaseType and the Codebase functions.
        /// </summary>
        private struct AttributeMap
        {
            /// <summary>
            /// BaseName is the path prefix, ending in '/', that the methods go under. A null Type
            /// accepts any return type. Order is the base type's index times two.
            /// </summary>
            public Type BaseType;
            public string BaseName;
            public Type Type;
            public int Order;

            public AttributeMap(Type baseType, string baseName, Type type, int order)
            {
                BaseType = baseType;
                BaseName = baseName;
                Type = type;
                Order = order;
            }
        }

        /// <summary>
        /// Encapsulates the information required for processing reflection loading in a thread.
        /// </summary>
        private struct ReflectionThreadLoader
        {
            /// <summary>
            /// TreeList and ExistingNames are the same instances GetTreeInternal uses, so once the
            /// thread starts the caller must not touch them.
            /// </summary>
            public Type[] BaseTypes;
            public FilterWindow.FilterType FilterType;
            public UnityEngine.Object PropertiesObject;
            public int Order;
            public List<Element> TreeList;
            public HashSet<string> ExistingNames;
            public List<AttributeMap> ReflectedClassAttributes;
            public Action<List<Element>> OnComplete;

            public ReflectionThreadLoader(Type[] baseTypes, FilterWindow.FilterType filterType, UnityEngine.Object propertiesObject, int order,
                                            List<Element> treeList, HashSet<string> existingNames, List<AttributeMap> reflectedClassAttributes,
                                            Action<List<Element>> onComplete)
            {
                BaseTypes = baseTypes;
                FilterType = filterType;
                PropertiesObject = propertiesObject;
                Order = order;
                TreeList = treeList;
                ExistingNames = existingNames;
                ReflectedClassAttributes = reflectedClassAttributes;
                OnComplete = onComplete;
            }

            /// <summary>
            /// Returns all of the reflection elements. This can be a long running blocking process so call this method within a thread.
            /// </summary>
            public void FindReflectionElements()
            {
                // ReflectedClassAttributes is non-null here because for Class the thread is only
                // started when some base type has a ReflectedTypeAttribute.
                if (FilterType == FilterWindow.FilterType.Class) {

                    // Process the class methods.
                    var methods = UnitOptions.GetAvailableMethods();
                    for (int i = 0; i < methods.Length; ++i) {
                        var method = methods[i];

                        if (method.IsAbstract) {
                            continue;
                        }

                        for (int j = 0; j < ReflectedClassAttributes.Count; ++j) {
                            var reflectedClassAttribute = ReflectedClassAttributes[j];

                            // Otherwise the return type must match exactly; a derived return type
                            // does not match.
                            if (reflectedClassAttribute.Type != null && method.ReturnType != reflectedClassAttribute.Type) {
                                continue;
                            }

                            var validMethod = true;
                            // With a single base type and System.Math.Abs this starts as
                            // "/.Codebase/System/Math/".
                            var methodName = reflectedClassAttribute.BaseName + method.ReflectedType.FullName.Replace('.', '/') + "/";
                            // Property accessors without parameters are listed by accessor name
                            // only, such as "get_Position". Indexer accessors keep their parameter
                            // list.
                            var isProperty = method.IsSpecialName && (method.Name.StartsWith("get_") || method.Name.StartsWith("set_"));
                            var parameters = method.GetParameters();
                            if (!isProperty || parameters.Length > 0) {
                                methodName += method.Name + "(";
                                if (parameters != null) {
                                    for (int k = 0; k < parameters.Length; ++k) {
                                        // Ref and out parameters are currently not supported through the type system.
                                        if (parameters[k].ParameterType.IsByRef) {
                                            validMethod = false;
                                            break;
                                        }

                                        if (k > 0) {
                                            methodName += ", ";
                                        }
                                        methodName += parameters[k].Name;
                                    }
                                }
                                methodName += ")";
                            } else { // Properties shouldn't show the parameters - they should just be the name.
                                methodName += method.Name;
                            }

                            if (validMethod) {
                                // Adds a folder for each part of the declaring type's full name,
                                // such as "/.Codebase/System" and "/.Codebase/System/Math", so the
                                // method has a parent.
                                AddCategories(TreeList, ExistingNames, reflectedClassAttribute.BaseName, method.ReflectedType.FullName, c_NamespaceSeperatorChar, reflectedClassAttribute.Order, false);

                                // FilterType is Class in this branch, so the isNamespace argument
                                // always evaluates to false and any '.' in the path is kept.
                                TreeList.Add(new Element(methodName, method, reflectedClassAttribute.BaseType, reflectedClassAttribute.Order,
                                                            !(FilterType != FilterWindow.FilterType.AllTypes && FilterType != FilterWindow.FilterType.AvailableTypes) || FilterType == FilterWindow.FilterType.AllNonUnityObjectTypes, true));
                            }
                        }
                    }
                } else if (FilterType == FilterWindow.FilterType.AvailableTypes) {
                    var types = UnitOptions.GetAvailableTypes();
                    for (int i = 0; i < types.Length; ++i) {
                        var type = types[i];
                        // Entries here go under "Codebase/", the folder GetTreeInternal adds as
                        // ".Codebase" for AvailableTypes.
                        AddCategories(TreeList, ExistingNames, c_CodebasePrefixPath, type.Namespace, c_NamespaceSeperatorChar, Order, true);
                        TreeList.Add(new Element(c_CodebasePrefixPath + UnitOptions.GetName(type, true), type, Order, true));
                    }
                } else if (FilterType == FilterWindow.FilterType.AllTypes || FilterType == FilterWindow.FilterType.AllNonUnityObjectTypes) {
                    var allTypes = UnitOptions.GetAllTypes();
                    for (int i = 0; i < allTypes.Length; ++i) {
                        var type = allTypes[i];
                        if (FilterType == FilterWindow.FilterType.AllNonUnityObjectTypes && typeof(UnityEngine.Object).IsAssignableFrom(type)) {
                            continue;
                        }

                        AddCategories(TreeList, ExistingNames, c_CodebasePrefixPath, type.Namespace, c_NamespaceSeperatorChar, Order, true);
                        TreeList.Add(new Element(c_CodebasePrefixPath + UnitOptions.GetName(type, true), type, Order, true));
                    }
                } else {
                    Type[] availablePropertyTypes = null;
                    if (FilterType == FilterWindow.FilterType.Properties) {
                        availablePropertyTypes = UnitOptions.GetAvailableTypes();
                    } else { // A specific object - could be a GameObject, Component, or a ScriptableObject.
                        if (PropertiesObject is ScriptableObject || PropertiesObject is Component) {
                            availablePropertyTypes = new Type[] { PropertiesObject.GetType() };
                        } else if (PropertiesObject is GameObject) {
                            var gameObject = PropertiesObject as GameObject;
                            var components = gameObject.GetComponents<Component>();
                            availablePropertyTypes = new Type[components.Length];
                            for (int i = 0; i < availablePropertyTypes.Length; ++i) {
                                availablePropertyTypes[i] = components[i].GetType();
                            }
                        }
                    }
                    // An object that is not a ScriptableObject, Component or GameObject adds no
                    // entries, but OnComplete still runs, so the cache entry is still replaced.
                    if (availablePropertyTypes == null) {
                        OnComplete(TreeList);
                        return;
                    }

                    // Using a dictionary allows for checking quick if an object has another object of the same type.
                    Dictionary<Type, int> componentCountMap = null;
                    for (int i = 0; i < availablePropertyTypes.Length; ++i) {
                        // Ignore all types other than Components and ScriptableObjects.
                        if (!typeof(Component).IsAssignableFrom(availablePropertyTypes[i]) && !typeof(ScriptableObject).IsAssignableFrom(availablePropertyTypes[i])) {
                            continue;
                        }

                        var properties = availablePropertyTypes[i].GetProperties(BindingFlags.Public | BindingFlags.Instance);
                        if (properties.Length == 0) {
                            continue;
                        }
                        var addedCategory = false;
                        var namespaceCategory = string.Empty;
                        var objectName = string.Empty;
                        // Add the namespace when there is more than one type available. This way the window won't have unnecessary namespace clutter.
                        if (availablePropertyTypes.Length != 1 || PropertiesObject is GameObject) {
                            if (PropertiesObject is GameObject) {
                                objectName = availablePropertyTypes[i].Name;
                                // There may be multiple components of the same type.
                                if (componentCountMap == null) {
                                    componentCountMap = new Dictionary<Type, int>();
                                }
                                // The first component of a type keeps its plain name and is stored
                                // with count 0. Later ones get " (1)", " (2)", so two Rigidbody
                                // components give "Rigidbody" and "Rigidbody (1)".
                                if (componentCountMap.TryGetValue(availablePropertyTypes[i], out int componentCount)) {
                                    componentCount++;
                                    componentCountMap[availablePropertyTypes[i]] = componentCount;
                                    objectName += string.Format(" ({0})", componentCount);
                                } else {
                                    componentCountMap.Add(availablePropertyTypes[i], componentCount);
                                }
                                // On a GameObject each component becomes its own folder named
                                // after it.
                                namespaceCategory = objectName;
                                objectName += c_PathSeperatorChar;
                            } else {
                                objectName = availablePropertyTypes[i].FullName + c_CodebasePrefixPath;
                            }
                        }
                        for (int j = 0; j < properties.Length; ++j) {
                            // Only properties whose type is exactly the first base type are
                            // listed.
                            if (properties[j].PropertyType != BaseTypes[0]) {
                                continue;
                            }
                            var propertyInfo = properties[j];
                            // Only include properties with a public getter and setter.
                            if (propertyInfo.GetGetMethod() == null || propertyInfo.GetSetMethod() == null) {
                                continue;
                            }

                            // The folder is added only once a matching property is found, so
                            // components without one leave no empty folder.
                            if (!addedCategory && !string.IsNullOrEmpty(namespaceCategory)) {
                                AddCategories(TreeList, ExistingNames, string.Empty, namespaceCategory, NamespaceSeperator, Order, false);
                                addedCategory = true;
                            }
                            TreeList.Add(new Element(objectName + properties[j].Name, properties[j], Order, false));
                        }
                    }
                }

                OnComplete(TreeList);
            }
        }

        private static FilterWindowProvider s_Instance;
        // The reflection thread writes its tree while the main thread reads and clears the cache.
        private ConcurrentDictionary<string, Element[]> m_CachedTrees = new ConcurrentDictionary<string, Element[]>();

        private static FilterWindowProvider Instance
        {
            get
            {
                // Unity's == is true for a destroyed object, so a destroyed instance is recreated
                // with an empty cache. HideAndDontSave keeps it out of the hierarchy and out of
                // saved data.
                if (s_Instance == null) {
                    s_Instance = CreateInstance<FilterWindowProvider>();
                    s_Instance.hideFlags = HideFlags.HideAndDontSave;
                }
                return s_Instance;
            }
        }

        /// <summary>
        /// Returns the types and methods to build up the filter tree.
        /// </summary>
        /// <param name="baseTypes">The base type of the requested elements.</param>
        /// <param name="filterType">The type of elements to display in the window.</param>
        /// <param name="title">The title of the window.</param>
        /// <param name="propertiesObject">The object to display properties for.</param>
        /// <param name="onThreadStart">When the reflection filter is invalided another thread is started, however ideally you would wait for the thread to complete.</param>
        /// <param name="onValidateType">Callback to determine if a type is valid.</param>
        /// <returns>A list of elements to build up the filter tree.</returns>
        public static Element[] GetTree(Type[] baseTypes, FilterWindow.FilterType filterType, UnityEngine.Object propertiesObject, string title, Action<Thread> onThreadStart, Func<Type, bool> onValidateType)
        {
            return Instance.GetTreeInternal(baseTypes, filterType, propertiesObject, title, onThreadStart, onValidateType);
        }

        /// <summary>
        /// Internal method which returns the types and methods to build up the filter tree.
        /// </summary>
        /// <param name="baseTypes">The base type of the requested elements.</param>
        /// <param name="filterType">The type of elements to display in the window.</param>
        /// <param name="title">The title of the window.</param>
        /// <param name="propertiesObject">The object to display properties for.</param>
        /// <param name="onThreadStart">When the reflection filter is invalided another thread is started, however ideally you would wait for the thread to complete.</param>
        /// <param name="onValidateType">Callback to determine if a type is valid.</param>
        /// <returns>A list of elements to build up the filter tree.</returns>
        private Element[] GetTreeInternal(Type[] baseTypes, FilterWindow.FilterType filterType, UnityEngine.Object propertiesObject, string title, Action<Thread> onThreadStart, Func<Type, bool> onValidateType)
        {
            // Return the tree immediately if it is cached.
            if (m_CachedTrees.TryGetValue(title + baseTypes[0] + baseTypes.Length + (propertiesObject != null ? propertiesObject.GetHashCode() : 0), out Element[] cachedTree)) {
                // The key joins the title, the first base type, the base type count and the
                // properties object's hash, or 0 without one, so baseTypes must hold at least one
                // entry. A null thread tells the caller that nothing is loading.
                onThreadStart?.Invoke(null);
                return cachedTree;
            }

            // existingNames holds every folder path added, so a repeated namespace or category
            // creates only one folder.
            var treeList = new List<Element>();
            var existingNames = new HashSet<string>();
            List<AttributeMap> reflectedClassAttributes = null;
            // Becomes false where the background reflection load is needed, which starts the
            // thread below.
            var ignoreReflectionTypes = true;
            // Order passed to the reflection loader. Property and all-type entries use 1, and
            // AvailableTypes overwrites it.
            var order = 1;
            // Add a type if it has an optional Category attribute.
            if (filterType == FilterWindow.FilterType.Class) {
                var baseNames = new string[baseTypes.Length];
                for (int i = 0; i < baseTypes.Length; ++i) {
                    // Some types may want the type variations to be grouped into groupings. (i.e. Data/State/Inventory/Has Item vs Data/Relationship/Inventory/Has Item).
                    if (baseTypes.Length > 1) { // There are more than one base type. Append the name of the type to the beginning of the path.
                        var baseName = baseTypes[i].Name;
                        var displayName = baseTypes[i].GetCustomAttribute<DisplayName>();
                        if (displayName != null && !string.IsNullOrEmpty(displayName.Name)) {
                            baseName = displayName.Name;
                        } else {
                            var objectName = baseTypes[i].GetCustomAttribute<ObjectName>();
                            if (objectName != null && !string.IsNullOrEmpty(objectName.Name)) {
                                baseName = objectName.Name;
                            }
                        }
                        // With several base types each group gets its own top folder, such as
                        // "State/". With one base type the prefix is just "/", which SortTree
                        // treats as top level.
                        baseNames[i] = baseName.Trim(c_PathSeperatorChar) + c_PathSeperatorChar;
                        // A group's folder gets Order i * 2 and its types i * 2 + 1, so groups
                        // follow the baseTypes order with the folder first. Base index 1 gives 2
                        // and 3.
                        AddCategories(treeList, existingNames, string.Empty, baseName, c_PathSeperatorChar, i * 2, false);
                    } else {
                        baseNames[i] = c_PathSeperatorChar.ToString();
                    }

                    var reflectedTypeAttribute = baseTypes[i].GetCustomAttribute<ReflectedTypeAttribute>();
                    if (reflectedTypeAttribute != null) {
                        if (reflectedClassAttributes == null) {
                            reflectedClassAttributes = new List<AttributeMap>();
                            // The reflection thread is only needed when some base type asks for
                            // codebase methods.
                            ignoreReflectionTypes = false;
                        }
                        AddCategories(treeList, existingNames, string.Empty, baseNames[i] + c_CodebasePrefix, c_PathSeperatorChar, i * 2, false);
                        // Methods for this base type go under a path such as "State/.Codebase/",
                        // or "/.Codebase/" with a single base type.
                        reflectedClassAttributes.Add(new AttributeMap(baseTypes[i], baseNames[i] + c_CodebasePrefix + c_PathSeperatorChar, reflectedTypeAttribute.ReturnType, i * 2));
                    }
                }

                var types = UnitOptions.GetAllTypes();
                for (int i = 0; i < types.Length; ++i) {
                    // Abstract types will never be constructed so they should be ignored.
                    if (types[i].IsAbstract || types[i].GetCustomAttribute<HideInFilterWindow>() != null) {
                        continue;
                    }

                    // Add the type to the first base type that it is assignable to. This will give more relevance to the given types to ensure that
                    // the user ultimately ends up with the favorites. Allow for a callback to validate that the type can be added.
                    var baseTypeIndex = -1;
                    for (int j = 0; j < baseTypes.Length; ++j) {
                        // onValidateType does not depend on j, so a type it rejects is skipped
                        // entirely. An accepted type appears once, under the first base type it
                        // derives from.
                        if (!baseTypes[j].IsAssignableFrom(types[i]) || (onValidateType != null && !onValidateType(types[i]))) {
                            continue;
                        }

                        baseTypeIndex = j;
                        break;
                    }
                    if (baseTypeIndex == -1) {
                        continue;
                    }

                    var category = types[i].GetCustomAttribute<Category>();
                    if (category != null && !string.IsNullOrEmpty(category.Name)) {
                        // Empty tokens are skipped, so "A//B" gives the same folders as "A/B".
                        var categoryTokens = category.Name.Split(c_PathSeperatorChar);
                        var categoryName = baseNames[baseTypeIndex];
                        for (int j = 0; j < categoryTokens.Length; ++j) {
                            if (string.IsNullOrEmpty(categoryTokens[j])) {
                                continue;
                            }

                            categoryName += categoryTokens[j];
                            if (!existingNames.Contains(categoryName)) {
                                treeList.Add(new Element(categoryName, null, baseTypeIndex * 2 + 1, false));
                                existingNames.Add(categoryName);
                            }
                            if (j < categoryTokens.Length - 1) {
                                categoryName += c_PathSeperatorChar;
                            }
                        }
                        treeList.Add(new Element(categoryName + c_PathSeperatorChar + UnitOptions.GetName(types[i]), types[i], baseTypes[baseTypeIndex], baseTypeIndex * 2 + 1, false));
                    } else {
                        treeList.Add(new Element(baseNames[baseTypeIndex] + UnitOptions.GetName(types[i]), types[i], baseTypes[baseTypeIndex], baseTypeIndex * 2 + 1, false));
                    }
                }
            } else if (filterType == FilterWindow.FilterType.AvailableTypes) {
                // Each non-abstract base type gets its own Order from 0 up, keeping the given
                // sequence. Favorites share the next value and the codebase folder the one after.
                order = 0;
                if (baseTypes != null) {
                    for (int i = 0; i < baseTypes.Length; ++i) {
                        // Abstract types will never be constructed so they should be ignored.
                        if (baseTypes[i].IsAbstract) {
                            continue;
                        }

                        treeList.Add(new Element(UnitOptions.GetName(baseTypes[i]), baseTypes[i], order, true));
                        order++;
                    }
                }

                var favoriteTypes = UnitOptions.GetFavoriteTypes();
                if (favoriteTypes != null) {
                    for (int i = 0; i < favoriteTypes.Length; ++i) {
                        // Favorite types are special types which are available through the type system.
                        treeList.Add(new Element(UnitOptions.GetName(favoriteTypes[i]), favoriteTypes[i], order, true));
                    }
                }

                order++;
                // The Element constructor trims this to the folder "Codebase", which the thread
                // fills with types under "Codebase/".
                treeList.Add(new Element(c_CodebasePrefix, null, order, true));
                ignoreReflectionTypes = false;
            } else {
                // The first element is always nothing. This will allow the user to easily select the (none) field.
                if (filterType == FilterWindow.FilterType.Properties || filterType == FilterWindow.FilterType.PropertiesObject) {
                    // Order 0 keeps this entry at the top, since other entries in this branch use
                    // Order 1.
                    treeList.Add(new Element(FilterWindow.NullElementName, null, 0, false));
                }

                // GameObject properties are loaded immediately, all other properties are loaded within a thread.
                ignoreReflectionTypes = propertiesObject is GameObject;
                if (ignoreReflectionTypes) {
                    // GetComponents is Unity API, which is generally only usable from the main
                    // thread, so GameObject properties are read here synchronously. The callback
                    // hands back the same list it was given.
                    var reflectionLoader = new ReflectionThreadLoader(baseTypes, filterType, propertiesObject, order, treeList, existingNames, reflectedClassAttributes, (List<Element> completedTreeList) => { treeList = completedTreeList; });
                    reflectionLoader.FindReflectionElements();
                }
            }

            // The returned array is a snapshot. Entries the thread adds later only reach callers
            // through the replaced cache entry.
            SortTree(treeList);
            var tree = treeList.ToArray();

            // Properties generated from GameObjects are not valid after the ProperiesObject has been destroyed.
            if (filterType != FilterWindow.FilterType.PropertiesObject || !(propertiesObject is GameObject)) {
                // Cached before the thread starts, so a repeat call gets at least this first part
                // of the tree.
                m_CachedTrees.TryAdd(title + baseTypes[0] + baseTypes.Length + (propertiesObject != null ? propertiesObject.GetHashCode() : 0), tree);
            }

            Thread reflectionThread = null;
            // The reflection types can take a while to load. Let the second thread handle them after the first set of data is returned.
            if (!ignoreReflectionTypes) {
                // The thread appends to treeList after the array above was taken, then re-sorts it
                // and overwrites the cache entry under the same key, so only the next GetTree call
                // returns the full tree.
                var reflectionLoader = new ReflectionThreadLoader(baseTypes, filterType, propertiesObject, order, treeList, existingNames, reflectedClassAttributes, (List<Element> completedTreeList) =>
                {
                    try {
                        SortTree(completedTreeList);
                        m_CachedTrees[title + baseTypes[0] + baseTypes.Length + (propertiesObject != null ? propertiesObject.GetHashCode() : 0)] = completedTreeList.ToArray();
                    } catch (Exception) { } // The thread could throw an exception if the window is closed immediately after it is opened.
                });
                reflectionThread = new Thread(reflectionLoader.FindReflectionElements);
                reflectionThread.Start();
            }

            // Receives null when no thread was started.
            onThreadStart?.Invoke(reflectionThread);

            return tree;
        }

        /// <summary>
        /// Adds the categories and namespaces to the tree where required.
        /// </summary>
        private static void AddCategories(List<Element> treeList, HashSet<string> existingNames, string prefix, string name, char seperator, int order, bool isNamespace)
        {
            // The prefix is joined to the first part without a separator, so it must be empty or
            // end with '/'.
            if (string.IsNullOrEmpty(name)) {
                return;
            }
            if (existingNames.Contains(name)) {
                return;
            }

            // Categories are separated by '/'. Namespaces are separated by '.'.
            var names = name.Split(seperator);
            if (names.Length == 0) {
                return;
            }

            var path = prefix;
            for (int i = 0; i < names.Length; ++i) {
                // Empty parts are skipped, so a leading separator adds no empty folder:
                // "/.Codebase" split on '/' adds only "/.Codebase".
                if (string.IsNullOrEmpty(names[i])) {
                    continue;
                }

                if (i > 0) {
                    path += c_PathSeperatorChar;
                }
                path += names[i];
                if (!existingNames.Contains(path)) {
                    // Each intermediate path gets its own folder. "A.B.C" with prefix "Codebase/"
                    // adds "Codebase/A", "Codebase/A/B" and "Codebase/A/B/C".
                    treeList.Add(new Element(path, null, order, isNamespace));
                    existingNames.Add(path);
                }
            }
        }

        /// <summary>
        /// Sorts the tree.
        /// </summary>
        /// <param name="tree">The tree to sort.</param>
        private void SortTree(List<Element> tree)
        {
            // Sort the list so it is displayed in an alphabetical manner while taking into account the order.
            tree.Sort();

            // Assign the correct index of each element. This will ensure the IndexOf method isn't called each render.
            Dictionary<string, int> elementIndexMap = new Dictionary<string, int>();
            // Folders are registered as parents only when the loop reaches them, so a folder must
            // sort before its children or they get ParentIndex -1. Only elements with a null
            // ActionObject become parents, and Add throws if two folders share a FullName.
            for (int i = 0; i < tree.Count; ++i) {
                var element = tree[i];
                if (element.ActionObject == null) {
                    elementIndexMap.Add(element.FullName, i);
                }
                // Element is a struct, so this copy is written back at the end of the loop.
                element.Index = i;
                // The children are counted again below, also when a sorted tree is sorted again.
                element.ChildCount = 0;

                // The foldout needs the index of the parent.
                var lastIndexSeperator = element.FullName.LastIndexOf(c_PathSeperatorChar);
                // A separator at index 0 does not count, so paths that start with '/' stay top
                // level.
                if (lastIndexSeperator > 0) {
                    element.ParentIndex = elementIndexMap.TryGetValue(element.FullName.Substring(0, lastIndexSeperator), out int index) ? index : -1;
                    if (element.ParentIndex != -1) {
                        // Keep track of the child count so the UIElements can display the visibility.
                        var parentElement = tree[element.ParentIndex];
                        // The parent was already written back, so its copy is changed and stored
                        // again here.
                        parentElement.ChildCount++;
                        tree[element.ParentIndex] = parentElement;
                    }
                } else {
                    element.ParentIndex = -1;
                }

                // The indentation is translated into UIElement styles.
                element.NestLevel = element.FullName.Split(c_PathSeperatorChar).Length - 1;

                tree[i] = element;
            }
        }

        /// <summary>
        /// Clears the cache of the filter window tree hierarchies.
        /// </summary>
        public static void ClearCache()
        {
            Instance.ClearCacheInternal();
        }

        /// <summary>
        /// Internal method to clear the filter window tree hierarchies cache.
        /// </summary>
        private void ClearCacheInternal()
        {
            m_CachedTrees.Clear();
        }
    }
}
