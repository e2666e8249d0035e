/*
 * Keeps one static registry of gem objects that every caller shares. It recycles hidden gems,
 * creates new ones from prefabs, and groups nearby matching gems into clusters. Awake must run
 * before any static call, because it supplies the base prefab, the color table and the parent
 * transform. Cluster search is a recursive flood fill built on GetReachableGems, and its result is
 * stored in gemClasters for later cached reads.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class GemPool : MonoBehaviour
{
	public GameObject gemPrefab;
	public GameObject[] gemColorPrefabs;
	public string[] gemColorNames;

	/// <summary>
	/// These fields are static, so all GemPool instances and callers share one pool, one color
	/// table and one cluster list.
	/// </summary>
	static GameObject sGemPrefab;
	static ArrayList gemPool= new ArrayList();
	static Dictionary<string,GameObject> prefabColor= new Dictionary<string,GameObject>();
	static List<List<GameObject>> gemClasters = new List<List<GameObject>>();
	static Transform parentTransform;

	/// <summary>
	/// Gems above this height are left out of reachability and cluster building.
	/// </summary>
	private static float maxHightPosition = 5.1f;
	
	/// <summary>
	/// Awake replaces the pool and the color table, so any gems registered earlier are forgotten.
	/// Names and prefabs are paired by index, so there must be at least as many names as prefabs,
	/// and a repeated name makes Dictionary.Add throw.
	/// </summary>
	private void Awake() {
		sGemPrefab = gemPrefab;
		gemPool = new ArrayList();
		prefabColor = new Dictionary<string,GameObject>();
		
		int numColors = gemColorPrefabs.Count();
		if (prefabColor.Count == 0) {
			for (int i = 0; i < numColors; i++) {
				prefabColor.Add(gemColorNames[i], gemColorPrefabs[i]);
			}
		}
		
		parentTransform = transform;
	}
	
	public static void RemoveGem(GameObject go) {
		gemPool.Remove(go);
	}
	
	public static void Add(GameObject go) {
		gemPool.Add(go);
	}
	
	/// <summary>
	/// An empty stage matches any stage, and hidden gems are skipped while onlyActive is true. For
	/// example, CountGems(true, "hidden") is always 0, so hidden gems can only be counted with
	/// onlyActive false.
	/// </summary>
	public static int CountGems(bool onlyActive = true, string stage = "") {
		int cnt = 0;
		foreach(GameObject gem in gemPool) {
			Gem script = gem.GetComponent<Gem>();
			
			if (script.stage == "hidden" && onlyActive) {
				continue;
			}
			
			if (stage != string.Empty && script.stage != stage) {
				continue;
			}
			
			cnt++;
		}
		
		return cnt;
	}
	
	public static List<GameObject> GetGems(bool onlyActive = true, string stage = "", string color = "", bool insideBox = false) {
		List<GameObject> gems = new List<GameObject>();
		foreach(GameObject gem in gemPool) {
			Gem script = gem.GetComponent<Gem>();
			
			if (script.stage == "hidden" && onlyActive) {
				continue;
			}
			
			if (stage != string.Empty && script.stage != stage) {
				continue;
			}
			
			if (color != string.Empty && script.color != color) {
				continue;
			}

			if (insideBox) {
				if (gem.transform.position.y > 5f) continue;
			}
			
			gems.Add(gem);
		}
		return gems;
	}

	public static void hideAllGems() {
		foreach(GameObject gem in gemPool) {
			hideOneGem(gem);
		}
	}
	
	/// <summary>
	/// Moves the gem to the origin, marks it "hidden" and deactivates it. It stays in the pool so
	/// it can be reused.
	/// </summary>
	public static void hideOneGem(GameObject go) {
		go.transform.position = Vector3.zero;
		go.GetComponent<Gem>().stage = "hidden";
		go.SetActive(false);
	}

	public static List<List<GameObject>> getAllPossibleClasters(float distance, bool useCached = false) {
		if (!useCached) {
			FindPossibleClasters(distance);
		}
		return gemClasters;
	}
	
	/// <summary>
	/// Reuses the first hidden gem of the requested color. If there is none, it instantiates the
	/// base prefab, places the color body under the child tagged gemBody, parents the gem to the
	/// pool and registers it. The color must be a key added in Awake, or the dictionary lookup
	/// throws. A reused gem keeps the stage "hidden" and is not activated here.
	/// </summary>
	public static GameObject GetOneInactiveGem(string color) {
		GameObject g = null;
		
		//see if gem exists
		g = gemPool.ToArray().Cast<GameObject>().Select(go => go.GetComponent<Gem>()).
			Where(gem => gem.color == color && gem.stage == "hidden").Select(gem => gem.gameObject).FirstOrDefault();
		
		//if not exists then create new gem
		if(g == null) {
			g = (GameObject)Instantiate(sGemPrefab);
			
			g.GetComponent<Gem>().color = color;
			
			//colorhost here
			GameObject bodyHost = gameUtils.GetChildWithTag(g, "gemBody", false);
			GameObject bodyColor = (GameObject)Instantiate(prefabColor[color]);
			bodyColor.transform.SetParent(bodyHost.transform, false);
			bodyColor.transform.localPosition = Vector3.zero;
			
			g.transform.parent = parentTransform;
			gemPool.Add(g);
		}
		
		g.gameObject.rigidbody2D.isKinematic = false;
		g.gameObject.collider2D.isTrigger = false;
		
		return g;
	}

	/// <summary>
	/// Returns the gems within distance of host, leaving out host, inactive gems and any gem above
	/// maxHightPosition. With onlyChainable set, a gem must also match host, and host must be
	/// connectable.
	/// </summary>
	public static GameObject[] GetReachableGems(GameObject host, float distance, bool onlyChainable = true) {
		List<GameObject> neighbours = new List<GameObject>();
		Gem hostGem = host.GetComponent<Gem>();
		foreach(GameObject gem in gemPool) {
			if (gem == host) continue;

			Gem gemScript = gem.GetComponent<Gem>();
			if (gemScript.transform.position.y > maxHightPosition || hostGem.transform.position.y > maxHightPosition) {
				continue;
			}
			
			if (!gemScript.isActive()) continue;
			
			if(Vector3.Distance(gem.transform.position, host.transform.position) > distance) {
				continue;
			}
			
			if (onlyChainable) {
				if(!gemScript.isMatchabgeWithGem(hostGem)) continue;
				
				if(!hostGem.isConnectable()) continue;
			}
			
			neighbours.Add(gem);
			
		}
		return neighbours.ToArray();
	}
	
	public static bool isGemReachable(GameObject host, float distance, GameObject target) {
		GameObject[] reachableGems = GetReachableGems(host, distance, true);
		foreach(GameObject gem in reachableGems) {
			if (gem == target) return true;
		}
		return false;
	}
	
	/// <summary>
	/// Each attempt rebuilds the candidate list and picks one at random. The result is null when
	/// nothing matches, or when all 20 default attempts land on exempt gems, for example if the
	/// only match is exempt.
	/// </summary>
	public static GameObject GetRandomGem(string stage = "", string color = "", bool insideBox = false, 
	                                      List<GameObject> exempt = null, int maxAttempts = 20) {
		if (exempt == null) {
			exempt = new List<GameObject>();
		}
		
		while(maxAttempts-- > 0) {
			List<GameObject> foundGems = gemPool.ToArray().Cast<GameObject>().Select(go => go.GetComponent<Gem>()).
				Where(gem => (gem.color == color || color == string.Empty) && (gem.stage == stage || stage == string.Empty) 
				&& gem.transform.localPosition.y < 5f).Select(gem => gem.gameObject).ToList();
			
			if (foundGems.Count == 0) {
				return null;
			}
			int gemIndex = gameUtils.RandomIntInRange(0, foundGems.Count);
			
			if (!exempt.Contains(foundGems[gemIndex])) {
				return foundGems[gemIndex];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// If a super chain is found, it becomes the only cluster. Otherwise each unplaced gem below
	/// maxHightPosition seeds a flood fill, and clusters under three gems are dropped. For example,
	/// three mutually reachable gems stay as one cluster, while a lone gem is removed.
	/// </summary>
	public static void FindPossibleClasters(float distance) {
		gemClasters.Clear();

		//special case of the gem chain
		List<GameObject> superChain = findSuperChain(distance);
		if (superChain.Count > 0) {
			gemClasters.Add(superChain);
			return;
		}
		
		foreach(GameObject gem in gemPool) {
			
			// Skips gems already placed in an earlier cluster, so each gem belongs to at most one.
			if (gemClasters.SelectMany(chains => chains, (chains, item) => new { chains, item }).Where(a => gem == a.item).Select(a => a.item).FirstOrDefault() != null) {
				continue;
			}
			
			List<GameObject> newChain = new List<GameObject>();
			if (gem.transform.position.y < maxHightPosition) {
				newChain.Add(gem);
				addReachableGemsToClaster(newChain, gem, distance);
				gemClasters.Add(newChain);
			}
		}
		
		foreach (List<GameObject> chain in getAllPossibleClasters(distance, true).ToArray()) {
			if (chain.Count < 3) { //remove clusters smaller than three
				gemClasters.Remove(chain);
			}
		}
	}
	
	/// <summary>
	/// Returns the first super-stage gem that can reach a chainable neighbour, paired with that
	/// neighbour, or an empty list if there is none.
	/// </summary>
	private static List<GameObject> findSuperChain(float distance) {
		List<GameObject> res = new List<GameObject>();
		
		List<GameObject> super = GetGems(true, "super");
		
		foreach(GameObject gem in super) {
			GameObject[] connected = GetReachableGems(gem, distance);
			if (connected.Length > 0) {
				res.Add(gem);
				res.Add(connected[0]);
				break;
			}
		}
		return res;
	}
	
	public static GameObject[] GetGemsInCluster(GameObject host, float distance) {
		List<GameObject> chain = new List<GameObject>();
		chain.Add(host);
		addReachableGemsToChain(chain, host, distance);
		return chain.ToArray();
	}
	
	/// <summary>
	/// Depth-first fill in which the chain also serves as the visited set, so each gem is added
	/// once. Recursion depth grows with cluster size.
	/// </summary>
	private static void addReachableGemsToChain(List<GameObject> chain, GameObject gem, float distance) {
		GameObject[] reachabe = GetReachableGems(gem, distance);
		
		if (reachabe.Length < 1) {
			return;
		}
		
		foreach(GameObject go in reachabe) {
			if (gem == go) continue;
			
			GameObject found = chain.Where(item => go == item).FirstOrDefault();
			if (found != null) {
				continue;
			}
			chain.Add(go);
			addReachableGemsToChain(chain, go, distance);
		}
	}
	
	/// <summary>
	/// Also skips gems already in a stored cluster. The chain being built is not in gemClasters
	/// yet, so it is checked separately.
	/// </summary>
	private static void addReachableGemsToClaster(List<GameObject> chain, GameObject gem, float distance) {
		GameObject[] reachabe = GetReachableGems(gem, distance);
		
		if (reachabe.Length < 1) {
			return;
		}
		
		foreach(GameObject go in reachabe) {
			if (gem == go) continue;
			
			GameObject found = gemClasters.SelectMany(chains => chains, (chains, item) => new { chains, item }).Where(a => go == a.item).Select(a => a.item).
				FirstOrDefault();
			if (found != null) {
				continue;
			}
			found = chain.Where(item => go == item).FirstOrDefault();
			if (found != null) {
				continue;
			}
			chain.Add(go);
			addReachableGemsToClaster(chain, go, distance);
		}
	}	
}
