/*
 * Creates resources for ResourceLoader either at once, from the Resources folder or a loaded
 * bundle, or through a coroutine-driven task queue. Asynchronous requests become
 * ResourceLoadingTask objects in mResourceLoadingTasks. Each queue state in mLoadingStates marks a
 * worker as running and holds the task it is processing, so cancellation reaches tasks both
 * waiting and in progress. Every path builds a parser with ParserFactory, runs it, and reports the
 * result or error through the parent's Raise methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace IxteTra {

// internal Resource Maker for ResourceLoder
public class ResourceMaker {
    /// <summary>
    /// This is the initial capacity of the task queue, not a limit on its size.
    /// </summary>
    protected const int CONTAINER_CAPACITY = 32;
    protected ResourceLoader mParent;
    // loading queues
    protected class ResourceLoadingQueueState {
        /// <summary>
        /// This flag is true while a worker coroutine owns this state, and it keeps
        /// StartLoadResourceFromBundle from starting a second worker on it.
        /// </summary>
        public bool mStarted;
        public Stack<ResourceLoadingTask> mOnLoadingResourceTasks = new Stack<ResourceLoadingTask>();
        public ResourceLoadingQueueState() {
            
        }
        
        public void Reset() {
            mStarted = false;
            mOnLoadingResourceTasks.Clear();
        }
    };
    
    protected ResourceLoadingQueueState[] mLoadingStates;
    protected Queue<ResourceLoadingTask> mResourceLoadingTasks = new Queue<ResourceLoadingTask>(CONTAINER_CAPACITY);
    protected ParserFactory mParserFactory;
    /// <summary>
    /// Sets the number of queue states, and so of concurrent workers; with 1, requests load
    /// strictly one after another.
    /// </summary>
    protected int mMaxLoadingThreadNum = 1;

    public ResourceMaker(ResourceLoader parent) {
        mParent = parent;
        mParserFactory = new ParserFactory(this);
        
        mLoadingStates = new ResourceLoadingQueueState[mMaxLoadingThreadNum];
        for(int i = 0; i < mMaxLoadingThreadNum; ++i) {
            var queue_state = new ResourceLoadingQueueState();
            mLoadingStates[i] = queue_state;
        }
    }
    
    // fallback lookup in the global bundles when Shader.Find() fails
    public Shader FindShader(string ShaderName)
    {
        // The global bundles are searched, in list order, only when Shader.Find fails, and bundles
        // that are not loaded are skipped. Each bundle is tried with the full name and then with
        // the part after the last slash, so Custom/Water is also tried as Water. When nothing
        // matches, an error is logged and null is returned.
        Shader shader = Shader.Find(ShaderName);
        if(shader == null)
        {
            var Bundles = mParent.GetGlobalBundle();
            foreach(string Bundle in Bundles)
            {
                AssetBundle package = mParent.BundleLoader.GetLoadedBundle(Bundle);
                if(package == null)
                {
                    continue;
                }
                shader = package.Load(ShaderName, typeof(Shader)) as Shader;
                if(shader == null)
                {
                    shader = package.Load(ShaderName.Substring(ShaderName.LastIndexOf('/') + 1), typeof(Shader)) as Shader;
                }
                
                if(shader != null)
                {
                    break;
                }
            }
            
            if(shader == null)
            {
                MidLayerTools.LogError("Shader [" + ShaderName + "] Not Found in Global Bundles");
            }
        }
        return shader;
    }

    // common method for ResourceParser to load resource from Resources folder
    public object LoadResourceFromResFolder(string name, System.Type type, out string error) {
        // Any factory error is overwritten, so a null parser always reads as an unsupported type.
        // A LoadingError is passed out together with whatever object the parser returned, which
        // may still be non-null.
        IResourceParser res_parser = mParserFactory.CreateResourceParser(type, name, out error);
        if(res_parser == null) {
            error = ResourceMngTools.ERROR_UNKNOWN_RESOURCE_TYPE;
            return null;
        }

        object obj = res_parser.MakeResourceFromResourcesFolder();

        if(res_parser.LoadingError != null) {
            error = res_parser.LoadingError;
        }
        
        return obj;
    }
    
    public object LoadResourceFromBundle(string bundle_vpath, string name, System.Type type, out string error) {
        error = null;
        
        // The bundle must already be loaded by BundleLoader and must hold a BundleDesc under
        // BUNDLE_DESC_NAME. If either is missing, the result is null with its own error.
        AssetBundle bundle = mParent.BundleLoader.GetLoadedBundle(bundle_vpath);
        if(bundle == null) {
            error = ResourceMngTools.ERROR_LOAD_RESOURCE_FORM_UNLOAD_BUNDLE;
            return null;
        }
        
        BundleDesc bnd_desc = bundle.Load(ResourceMngTools.BUNDLE_DESC_NAME, typeof(BundleDesc)) as BundleDesc;
        if(bnd_desc == null) {
            error = ResourceMngTools.ERROR_ASSETBUNDLE_ERROR;
            return null;
        }

        IResourceParser res_parser = mParserFactory.CreateResourceParserFromBundle(bnd_desc, bundle, type, name, bundle_vpath, out error);
        if(res_parser == null) {
            error = ResourceMngTools.ERROR_UNKNOWN_RESOURCE_TYPE;
            return null;
        }
        
        object obj = res_parser.MakeResourceFromBundle();

        if(res_parser.LoadingError != null) {
            error = res_parser.LoadingError;
        }

        return obj;
    }

    public void StartLoadResourceFromBundle(string bundle_vpath, string name, System.Type type) {
        // A type with no known string fails at once through OnResourceLoading with percent 0,
        // before any task is queued.
        string res_type = ResourceMngTools.ResourceTypeToString(type);
        if (res_type == ResourceMngTools.RESOURCE_TYPE_UNKNOWN) {
            mParent.RaiseOnResourceLoadingEvent(bundle_vpath, name, 0, ResourceMngTools.ERROR_UNKNOWN_RESOURCE_TYPE);
            return ;
        }
        
        // add a task
        ResourceLoadingTask lding_task = new ResourceLoadingTask(bundle_vpath, name, type);
        mResourceLoadingTasks.Enqueue(lding_task);

        // we need to know the loading thread is running or not
        foreach(ResourceLoadingQueueState state in mLoadingStates) {
            if(state.mStarted == false) {
                mParent.StartCoroutine(_LoadingResourceInNewQueue(state));
                break;
            }
        }
    }

    IEnumerator _LoadingResourceInNewQueue(ResourceLoadingQueueState state) {
        // make the queue work
        state.mStarted = true;
        yield return mParent.StartCoroutine(_CoLoadingResource(state));
        
        // finish
        state.Reset();
    }
    
    IEnumerator _CoLoadingResource(ResourceLoadingQueueState state) {
        // The task is pushed onto the state's stack so _CancelOnLoadingTasks can flag it while it
        // is in progress.
        ResourceLoadingTask lding_task = mResourceLoadingTasks.Dequeue();
        state.mOnLoadingResourceTasks.Push(lding_task);

        // cancel is checked before starting, after the BundleDesc load and after the parser
        // finishes, and a cancelled task raises no further event.
        if(!lding_task.cancel) {
            string bundle_url = lding_task.bundle_vpath;
            string error = null;
            AssetBundle bundle = mParent.BundleLoader.GetLoadedBundle(lding_task.bundle_vpath);
            if(bundle == null) {
                error = ResourceMngTools.ERROR_LOAD_RESOURCE_FORM_UNLOAD_BUNDLE;
                mParent.RaiseOnResourceLoadingEvent(bundle_url, lding_task.resource_name, 0, error);
            } else {
                AssetBundleRequest bnd_q = bundle.LoadAsync(ResourceMngTools.BUNDLE_DESC_NAME, typeof(BundleDesc));
                yield return bnd_q;

                if(!lding_task.cancel) {
                    BundleDesc bnd_desc = bnd_q.asset as BundleDesc;

                    string createparser_error = null;
                    IResourceParser parser = mParserFactory.CreateResourceParserFromBundle(bnd_desc, bundle, lding_task.resource_type,
                        lding_task.resource_name, lding_task.bundle_vpath, out createparser_error);

                    if(parser == null) {
                        mParent.RaiseOnResourceLoadingEvent(bundle_url, lding_task.resource_name, 0, ResourceMngTools.ERROR_UNKNOWN_RESOURCE_TYPE);
                    } else {
                        yield return mParent.StartCoroutine(parser.CoMakeResourceFromBundle());

                        if(!lding_task.cancel) {
                            // A parser error is reported, but the resource is still fetched. If
                            // the resource is also null, a second event with
                            // ERROR_LOAD_ASSETBUNDLE_FAILED follows.
                            if(parser.LoadingError != null) {
                                mParent.RaiseOnResourceLoadingEvent(bundle_url, lding_task.resource_name, 0, parser.LoadingError);
                            }
                            
                            System.Object o = parser.GetResource();
                            if (o != null) {
                                mParent.RaiseOnResourceLoadedEvent(bundle_url, lding_task.resource_name, lding_task.resource_type, o);
                            } else {
                                mParent.RaiseOnResourceLoadingEvent(bundle_url, lding_task.resource_name, 0, ResourceMngTools.ERROR_LOAD_ASSETBUNDLE_FAILED);
                            }
                        }
                    }
                }
            }
        }

        // The task is popped before the next one starts, so the stack holds at most one entry.
        // Each further task runs in a coroutine nested inside this one.
        state.mOnLoadingResourceTasks.Pop();

        if(mResourceLoadingTasks.Count > 0) {
            yield return mParent.StartCoroutine(_CoLoadingResource(state));
        }
    }

    /// <summary>
    /// The count is queued tasks plus in-progress ones, and it includes cancelled tasks that are
    /// not yet dequeued.
    /// </summary>
    public int GetOnLoadingResourcesNum() {
        int ret = 0;
        ret += mResourceLoadingTasks.Count;
        for(int i = 0; i < mLoadingStates.Length; ++i) {
            ResourceLoadingQueueState state = mLoadingStates[i];
            ret += state.mOnLoadingResourceTasks.Count;
        }
        return ret;
    }
    
    /// <summary>
    /// Every task matching bundle path, name and type, duplicates included, is flagged rather than
    /// removed. A flagged queued task is still dequeued later and skipped.
    /// </summary>
    public void StopLoadingResource(string bundle_vpath, string name, System.Type type) {
        // remove if not start
        foreach(ResourceLoadingTask lding_task in mResourceLoadingTasks) {
            if(lding_task.bundle_vpath == bundle_vpath && lding_task.resource_name == name && lding_task.resource_type == type) {
                lding_task.cancel = true;
            }
        }

        _CancelOnLoadingTasks(bundle_vpath, name, type);
    }

    protected void _CancelOnLoadingTasks(string bundle_vurl, string name, System.Type type) {
        foreach(ResourceLoadingQueueState state in mLoadingStates) {
            foreach(ResourceLoadingTask lding_task in state.mOnLoadingResourceTasks) {
                if(lding_task.bundle_vpath == bundle_vurl && lding_task.resource_name == name && lding_task.resource_type == type) {
                    lding_task.cancel = true;
                }
            }
        }
    }

    public AssetBundle GetLoadedAssetBundle(string bundle_path) {
        return mParent.BundleLoader.GetLoadedBundle(bundle_path);
    }

    // for ResourceParser
    public ResourceLoader GetResourceLoader() {
        return mParent;
    }

    // 2. need mono
    public Coroutine StartCoroutine(IEnumerator co) {
        return mParent.StartCoroutine(co);
    }
}

}// namespace IxteTra
