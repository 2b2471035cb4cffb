using UnityEngine;
using System;
using System.Collections.Generic;

using System.Xml;

/*
Defines a course - a course is the list of obstacles that the player must avoid. Contains methods
to add new obstacles, and to remove them. 
*/
public class CourseDescriptor : MonoBehaviour
{
	[SerializeField]
	private ECourseType m_courseType;
	// detemines what kind of game play is used for the course - multi-lane, parameterized wipe out
	// or standard single lane parkour
	
	[SerializeField]
	private GameObject m_StartObstacle;
	// The first obstacle the player will travel through when starting the course.
	// Typically, this is a small plateau for the character to stand on, dropping away quickly.
	
	[SerializeField]
	private GameObject m_EndObstacle;
	/* The last obstacle before players find the ending evaluation of the course. 
	Typically, this is a platau for portal(s) to transition the player triumphantly 
	into the results course
	*/
	
	[SerializeField]
	private List<GameObject> m_Obstacles = new List<GameObject>();
	// list of obstacles on the course.
	
	private GameObject m_transitionGroup;
	// holds all transitions in the course. Allows for easy creation and destruction of
	// all transitions from the course. They are always in the same position relative to the 
	// obstacles.

	private List<GameObject> m_obstaclePrefabs = new List<GameObject>();
	/* The full list of obstacles that will be instantiated in the course. 
	Is populated by the description xml file.
	*/
	
	private Dictionary<EObstacleSize, GameObject> m_dataSizePrefabs = new Dictionary<EObstacleSize, GameObject>();
	/* Holds references to each of the "Pool" prefabs that spawngameobjects. Used to preserve references, 
	 * as well as avoid re-instantiating multiple times while the room is loading. */

	private Dictionary<EObstacleTransition, GameObject> m_transitionPrefabs = new Dictionary<EObstacleTransition, GameObject>();
	/* Contains prefabs corresponding to each of the possible transitions between two obstacles
	of different heights. Each prefab contains an associated Unity Animation Curve, which can
	be modified to alter the transition shape between two tiles */

	private float m_courseLength;
	/* Tracks the actual length of the course in Unity units. Used in computing positions of
	 * obstacles during the loading step. */
	
	private List<Transform> m_inGameCameraNodes;
	/* Used to store the list of camera nodes used for chase camera. Populated after
	calling a method to sort course division children by x-position.*/

	public int m_selectedEnv = 0;

	public ETheme m_theme;
	
	private int m_currentObstaclePrefabIndex = 0;
	/* Stores the current index to indicate which item in m_obstaclePrefabs is being
	instantiated.*/

	public bool m_isCourseLoaded;
	
	private GameObject m_startObstaclePrefab;
	private GameObject m_endObstaclePrefab;
	private GameObject m_startPlatformPrefab;
	private GameObject m_endPlatformPrefab;
	/* Holds the prefabs for the four types of platforms. Loaded from the stage description
	file. */
	
	public ETheme Theme
	{
		get { return m_theme; }
		set { m_theme = value; }
	}

	public Transform StartRacePosition
	{
		get 
		{ 
			return m_StartObstacle.GetComponentInChildren<StartPlatform>().SpawnPosition;
		}
	}

	public Transform EndRacePosition
	{
		get
		{
			return m_EndObstacle.GetComponentInChildren<EndPlatform>().SpawnPosition;
		}
	}

	public Transform EndRaceCamera
	{
		get 
		{
			return m_EndObstacle.GetComponentInChildren<EndPlatform>().CameraPosition;
		}
	}

	public ECourseType CourseType 
	{ 
		get { return m_courseType; } 
		set { m_courseType = value; } 
	}

	private void Start()
	{
		if (m_isCourseLoaded)
		{
			StartLevel();
		}
	}
	
	public void StartLevel()
	{
		// this is all done at LoadCourse if you have made the course from the CourseEditor
		if (m_courseLength <= float.Epsilon)
		{
			ComputeCourseLength(3.5f);
		}
		
		m_inGameCameraNodes = null;
		
		// update camera bounds based on course length
		CameraController mainCameraController =
			FindObjectOfType(typeof(CameraController)) as CameraController;
		
		// The bounds keep the current camera's y and height, but x and width are set to zero.
		Rect levelBounds = new Rect();
		levelBounds.x = 0.0f;
		levelBounds.y = mainCameraController.m_levelBounds.y;
		levelBounds.height = mainCameraController.m_levelBounds.height;
		levelBounds.width = 0.0f;
		
		mainCameraController.m_levelBounds = levelBounds;
		
		// apply the same bounds to platformer camera, if available
		PlatformerCamera platformerCameraController =
			FindObjectOfType(typeof(PlatformerCamera)) as PlatformerCamera;
		
		if (platformerCameraController)
		{
			platformerCameraController.m_levelBounds = levelBounds;
		}
	}

	// Finds the given obstacles index in the list.
	public int FindObstacleIndex(GameObject obstacle)
	{
		for(int i = 0; i < m_Obstacles.Count; i++)
		{
			if(m_Obstacles[i] == obstacle) //AFAIK, this compares references for GameObjects.
			{
				return i;
			}
		}
		
		// A missing object also returns 0, so it cannot be told apart from the first obstacle.
		return 0;
	}

	//Finds the next obstacle in the list based on the inputted position.
	private int FindNextObstacle(Vector3 pos)
	{
		for(int i = 0; i < m_Obstacles.Count; i++)
		{
			Transform spawnTrans = GetRespawnTransform(m_Obstacles[i]);
			
			// The 0.2 margin means a player standing right at a spawn point counts as having
			// reached it, so the same obstacle is not picked again.
			if(pos.x < spawnTrans.position.x - .2f)
			{
				return i;
			}
		}
		
		// Count means the player is past every respawn point. Callers must treat this as one
		// beyond the last index.
		return m_Obstacles.Count;
	}
	
	//Retrieves the player position. This was done from scratch as player objects
	//related to the character could have a wide variety of names. 
	private Vector3 GetPlayerPos()
	{
		// The player is looked up by the clone names of two character prefabs. If neither exists,
		// reading the transform throws.
		GameObject playerObj = GameObject.Find("CharacterController(Clone)");

		if ( !playerObj )
		{
			playerObj = GameObject.Find("CharacterController2(Clone)");
		}
		
		return playerObj.transform.position;
	}

	public void GoToPrevObstacle()
	{
		int prevObstacle = 0;
		
		Vector3 playerPos = GetPlayerPos();
		
		// Moving one unit left before searching and then subtracting one gives the obstacle whose
		// respawn point lies behind the player. The result is -1 when none does.
		prevObstacle = FindNextObstacle(playerPos + Vector3.left * 1) - 1;
		
		StageStateMachine instance = StageStateMachine.Instance;
		
		if(instance)
		{
			if(prevObstacle < 0)
			{
				// -1 means no obstacle lies behind, so the character is recreated at the course
				// start.
				instance.RecreateCharacter(false);
			}
			else
			{
				Transform spawnTrans = GetRespawnTransform(m_Obstacles[prevObstacle]);
				
				instance.RecreateCharacter(spawnTrans.position, spawnTrans.rotation);		
			}
			
			// Input is turned back on because the character was just recreated.
			instance.Character.GetComponent<InputHandler>().InputState = true;
			
		}
	}
	
	public void GoToNextObstacle()
	{	
		int nextObstacle = 0;
		
		Vector3 playerPos = GetPlayerPos();
		
		nextObstacle = FindNextObstacle(playerPos);
		
		StageStateMachine instance = StageStateMachine.Instance;
		
		if(instance)
		{
			if(nextObstacle < 0)
			{
				instance.RecreateCharacter(false);
			}
			else
			{				
				Transform spawnTrans;
				
				// Past the last respawn point, the player is sent to the end of the last obstacle
				// instead of indexing out of range.
				if(nextObstacle >= m_Obstacles.Count)
				{
					instance.CurrentObstacle = m_Obstacles[m_Obstacles.Count-1];
					spawnTrans = m_Obstacles[m_Obstacles.Count-1].GetComponentInChildren<ObstacleData>().EndObstacleTransform;
				}
				else
				{
					instance.CurrentObstacle = m_Obstacles[nextObstacle];
					
					spawnTrans = GetRespawnTransform(m_Obstacles[nextObstacle]);
				}

				instance.RecreateCharacter(spawnTrans.position, spawnTrans.rotation);	
				
			}
			
			instance.Character.GetComponent<InputHandler>().InputState = true;
		}
	}
	
	// Once the platforms are instantiated, continue adding obstacles with their respective
	// data pools once every call of the update method. Once all obstacles are created, instantiate
	// the end obstacle, and compute the transitions.
	private void Update()
	{
		// Loading is spread over frames, one obstacle per Update call. The end obstacle,
		// transitions, lighting and pre-render happen only after the last prefab, and only then is
		// m_isCourseLoaded set.
		if(!m_isCourseLoaded)
		{
			GameObject spawnObject = null;
			
			// Wipeout courses get no pool instance. CreateNewObstacle then reads the pool size
			// from the size prefab instead.
			if(m_courseType != ECourseType.WipeoutZone)
			{
				spawnObject = Instantiate(m_dataSizePrefabs[m_obstaclePrefabs[m_currentObstaclePrefabIndex].GetComponent<ObstacleData>().Size]) as GameObject;
				UpdateMaterials(spawnObject);
			}
			
			GameObject newObstacle = AddNewObstacle(Instantiate(m_obstaclePrefabs[m_currentObstaclePrefabIndex]) as GameObject,
						  spawnObject, 
						  Instantiate(m_startPlatformPrefab) as GameObject, 
						  Instantiate(m_endPlatformPrefab) as GameObject);
			
			UpdateMaterials(newObstacle);
			
			// The obstacle is placed at the position worked out in PrecomputeObstaclePositions for
			// the same index. The two lists must stay the same length and order.
			newObstacle.transform.localPosition = m_obstaclePositions[m_currentObstaclePrefabIndex];
			
			m_currentObstaclePrefabIndex++;

			// Water inside a pool is post-loaded with no obstacle. The shared water found by
			// GetWater is post-loaded with the new obstacle.
			if(spawnObject != null)
			{
				foreach(var water in spawnObject.GetComponentsInChildren<Water>())
				{
					water.PostLoad(null);
				}
			}

			Water w = GetWater();
			if(w)
				w.PostLoad(newObstacle);
			
			if(m_currentObstaclePrefabIndex >= m_obstaclePrefabs.Count)
			{				
				GameObject endObs =  Instantiate(m_endObstaclePrefab) as GameObject;
				CreateEndObstacle(endObs).transform.localPosition = m_endObstaclePosition;
				
				// Transitions need every obstacle and the end obstacle in place, because the last
				// transition reads the end obstacle's height.
				CreateTransitions(m_transitionPrefabs);

				EnvData.UpdateLighting();
				PreRenderer.Instance.PreRender(gameObject);
				
				m_isCourseLoaded = true;

			}
		}
	}

	public Transform GetRespawnTransform(GameObject currentObstacle)
	{
		// Qualifier and RoundTwo respawn at the end of the obstacle. Wipeout and Qualifier2
		// respawn at its start platform. Knockout and StartFromBeginning ignore the given
		// obstacle. Any other type returns null.
		switch(m_courseType)
		{
		//there are some rules as to how to handle "virtual" respawn positions
		//eventually, we should find a more abstract and adhoc way to determine this
		//independent of gametype.		
		case ECourseType.Qualifier:
		case ECourseType.RoundTwo:
			return currentObstacle.GetComponentInChildren<ObstacleData>().EndObstacleTransform;
			
		case ECourseType.WipeoutZone:
		case ECourseType.Qualifier2:
			return currentObstacle.GetComponentInChildren<StartPlatform>().SpawnPosition;
			
		case ECourseType.Knockout:
			// This reads EndPlatform on the end obstacle root itself, not on its children.
			return  m_EndObstacle.GetComponent<EndPlatform>().SpawnPosition;

		case ECourseType.StartFromBeginning:
			return m_StartObstacle.GetComponent<StartPlatform>().SpawnPosition;
		}
		
		return null;
	}

	// return a reference to the starting obstacle
	public GameObject StartObstacle
	{
		get { return m_StartObstacle; }
	}
	
	// return a reference to the ending obstacle
	public GameObject EndObstacle
	{
		get { return m_EndObstacle; }
	}
	
	// return a copy of the list of obstacles
	public GameObject[] Obstacles
	{
		get { return m_Obstacles.ToArray(); }
	}
	
	// return quantity of (uh.. obstacles, not including start or end platform)
	public int NumObstacles
	{
		get { return m_Obstacles.Count; }
	}
	
	// return the list of transforms where the camera should travel to for obstacles camera flyovers
	public List<Transform> CameraNodes
	{
		get
		{
			List<Transform> cameraNodes = new List<Transform>();
			
			foreach(GameObject obstacle in m_Obstacles)
			{
				// allows only for one camera node on all obstacles, but not required
				// to have them on any or every obstacle.
				Transform node = obstacle.GetComponentInChildren<ObstacleData>().transform.Find("CameraNode");
				
				if(node != null)
				{	
					cameraNodes.Add(node);
				}
			}
			
			// now for the end platform
			Transform endnode = m_EndObstacle.transform.Find("CameraNode");
			
			if(endnode != null)
			{	
				cameraNodes.Add(endnode);
			}
			
			return cameraNodes;
		}
	}
	
	// used for sorting camera nodes after they are collated
	private int SortByX(Transform a, Transform b)
	{
		// Mathf.Sign returns 1 for zero, so equal x positions compare as 1, not 0.
		return (int)Mathf.Sign(a.position.x - b.position.x);
	}
	
	// Used to locate all camera nodes in the relevant menu.
	private void AddInGameCameraNodes(Transform parent)
	{
		// Only direct children named GameplayCameraNode are collected. Deeper nodes are skipped.
		foreach(Transform n in parent)
		{
			if(n.name == "GameplayCameraNode")
			{	
				m_inGameCameraNodes.Add(n);
				
				// If this node has an associated dead space node as its child,
				// align it here with appropriate attributes.
				if(n.childCount == 1)
				{
					Transform deadZoneNode = n.transform.GetChild(0);
					Vector3 newPosition = n.position;
					Vector3 oldPostion = deadZoneNode.position;
					newPosition.x = oldPostion.x;
					deadZoneNode.position = newPosition;
					deadZoneNode.rotation = n.rotation;
					
					m_inGameCameraNodes.Add(deadZoneNode);
				}
					
			}
		}
	}

	/* Searches for the Stage Texture Modifier - an object that is used to query which texture
	 * is currently applied to the parametric textures. If it exists, iterate through each of the
	 * material elements on each subordinate object of the above, searching for parametric textures. 
	 * If they are found, set them to have the extracted texture of the environment. */
	public static void UpdateMaterials(GameObject o)
	{
		if(o == null)
			return;
		
		StageTextureModifier textureModifier = FindObjectOfType(typeof(StageTextureModifier)) as StageTextureModifier;
		
		if(textureModifier)
		{
			MeshRenderer[] meshes = o.GetComponentsInChildren<MeshRenderer>();
			
			foreach(MeshRenderer mesh in meshes)
			{
				// sharedMaterials are the material assets themselves, so the stage texture is
				// applied to every object using them, not only this one.
				foreach(Material mat in mesh.sharedMaterials)
				{
					textureModifier.ApplyStageTexture(mat);
				}
			}
		}
	}
	
	Water GetWater()
	{
		// looking in obstacle handles new obstacles with "water planes" as a child of themselves
		Water water = GetComponentInChildren<Water>();
		if(!water)
		{
			GameObject go = GameObject.Find("WaterPlane");
			if(go)
				water = go.GetComponent<Water>();
		}
		
		return water;
	}
	
	private void RecreateObstacle(int i, Water water)
	{
		// The replacement is built from m_obstaclePrefabs[i], so this needs the prefab list to
		// match m_Obstacles by index.
		GameObject oldObstacle = m_Obstacles[i].GetComponentInChildren<ObstacleData>().gameObject;
		
		// hack to preserve position and rotation of the obstacle outside of the pool
		// since the obstacle editor expects the obstacle inside the pool given
		// how obstacles were authored
		Transform tr = oldObstacle.transform;
		Vector3 pos = tr.position;
		Quaternion rot = tr.rotation;
		
		Vector3 localPos = tr.localPosition;
		Quaternion localRot = tr.localRotation;
		// end hack
		
		tr.parent = null;
		Destroy(oldObstacle);
		
		// The new copy is created at the old world pose, then parented, then given the old local
		// pose. This keeps it where the old one sat within the container.
		oldObstacle = Instantiate(m_obstaclePrefabs[i], pos, rot) 
				as GameObject;
		tr = oldObstacle.transform;
		tr.parent = m_Obstacles[i].transform;
		tr.localRotation = localRot;
		tr.localPosition = localPos;
		
		UpdateMaterials(oldObstacle);
		
		if(water)
		{
			water.PostLoad(oldObstacle);
		}
		
		SendMessage("ObstaclesChanged", SendMessageOptions.DontRequireReceiver);
	}
	
	// Used in response to a modification in an already loaded course.
	// Corresponds to a modification of a container prefab.
	public void RecreateObstacles()
	{
		// cause the next update to reload all the obstacles (after all keys are loaded)
		m_currentObstaclePrefabIndex = 0;
		
		// With no prefabs, for example in a course built only in the editor, nothing can be
		// rebuilt.
		if(m_obstaclePrefabs.Count <= 0)
		{
			return;
		}
		
		m_inGameCameraNodes = null;
			
		Water water = GetWater();
		
		for(int i = 0; i < m_Obstacles.Count; ++i)
		{
			// reload from prefab, make back in child
			
			RecreateObstacle(i, water);
		}
	}
	
	// Recreates a single obstacle within a course after a change to the underlying prefab.
	public void RecreateObstacle(GameObject obstacle)
	{
		m_inGameCameraNodes = null;
			
		Water water = GetWater();
		
		for(int i = 0; i < m_Obstacles.Count; ++i)
		{
			if(m_Obstacles[i] == obstacle)
			{
				// reload from prefab, make back in child
				RecreateObstacle(i, water);
				// Only the first match is rebuilt.
				break;
			}
		}
	}
	
	// Returns the set of camera nodes per each obstacle in the course; or generates
	// a new set of the course hasn't yet been loaded.
	public List<Transform> InGameCameraNodes
	{
		get
		{
			// The cached list is reused until something sets it to null. Every method that
			// rebuilds obstacles clears it.
			if(m_inGameCameraNodes != null) {return m_inGameCameraNodes;}
			
			m_inGameCameraNodes = new List<Transform>();
			AddInGameCameraNodes(m_StartObstacle.transform);
			
			foreach(GameObject obstacle in m_Obstacles)
			{
				AddInGameCameraNodes(obstacle.GetComponentInChildren<ObstacleData>().transform);
			}
			
			AddInGameCameraNodes(m_EndObstacle.transform);
			
			m_inGameCameraNodes.Sort(SortByX);
			
			return m_inGameCameraNodes;
		}
	}
	
	// called from editor - replace start obstacle
	public GameObject CreateStartObstacle(GameObject start)
	{
		if(m_StartObstacle != null)
		{
			Destroy(m_StartObstacle);
		}
		
		m_StartObstacle = start;
		// Parenting puts the obstacle under the course, so it moves with the course and is found
		// by searches within it.
		m_StartObstacle.transform.parent = transform;
		UpdateMaterials(m_StartObstacle);
		
		SendMessage("ObstaclesChanged", SendMessageOptions.DontRequireReceiver);
		
		return m_StartObstacle;
	}
	
	// called from editor - replace end obstacle
	public GameObject CreateEndObstacle(GameObject end)
	{
		if(m_EndObstacle != null)
		{
			Destroy(m_EndObstacle);
		}
		
		m_EndObstacle = end;
		m_EndObstacle.transform.parent = transform;
		UpdateMaterials(m_EndObstacle);
		
		SendMessage("ObstaclesChanged", SendMessageOptions.DontRequireReceiver);
		
		return m_EndObstacle;
	}

	// create a brand new obstacle
	private GameObject CreateNewObstacle(GameObject obstacle, GameObject pool, GameObject startPlatform, GameObject endPlatform)
	{
		return CreateNewObstacle(obstacle, pool, startPlatform, endPlatform, Vector3.zero);
	}
	
	// create a brand new obstacle
	private GameObject CreateNewObstacle(GameObject obstacle, GameObject pool, GameObject startPlatform, GameObject endPlatform, Vector3 position)
	{
		// Each obstacle gets a fresh container holding the obstacle, its pool and its two
		// platforms. The container is what m_Obstacles stores.
		GameObject theObstacle = new GameObject();
		theObstacle.AddComponent<RoundObstacle>();
		
		obstacle.transform.parent = theObstacle.transform;
		theObstacle.transform.parent = this.transform;
		
		float poolSize = 0;
		
		if(pool != null)
		{
			pool.transform.parent = theObstacle.transform;
			poolSize = pool.GetComponent<PoolData>().Size;
		}
		else
		{
			// Without a pool instance, the size comes from the size prefab for this obstacle. That
			// prefab must be loaded for its size to exist.
			poolSize = m_dataSizePrefabs[obstacle.GetComponent<ObstacleData>().Size].GetComponent<PoolData>().Size;
		}
		
		startPlatform.transform.parent = theObstacle.transform;
		startPlatform.transform.localPosition = new Vector3(startPlatform.transform.localPosition.x,
			obstacle.GetComponent<ObstacleData>().Height,
			startPlatform.transform.localPosition.z);
	
		theObstacle.transform.position = position;
		
		endPlatform.transform.parent = theObstacle.transform;
		// The end platform sits one pool length from the container origin, at the same obstacle
		// height as the start platform.
		endPlatform.transform.localPosition = new Vector3(poolSize, 
			obstacle.GetComponent<ObstacleData>().Height,
			endPlatform.transform.localPosition.z);
		
		
		SendMessage("ObstaclesChanged", SendMessageOptions.DontRequireReceiver);
		
		return theObstacle;
	}
	
	// Called from editor or course; adds a new obstacle to the end of the list of existing obstacles
	// in course.
	public GameObject AddNewObstacle(GameObject obstacle, GameObject pool, GameObject startPlatform, GameObject endPlatform)
	{
		return AddNewObstacle(obstacle, pool, startPlatform, endPlatform, Vector3.zero);
	}
	
	public GameObject AddNewObstacle(GameObject obstacle, GameObject pool, GameObject startPlatform, GameObject endPlatform, Vector3 position)
	{
		GameObject newObstacle = CreateNewObstacle(obstacle, pool, startPlatform, endPlatform, position);
		m_Obstacles.Add(newObstacle);
		
		UpdateObstacleNames();
		SendMessage("ObstaclesChanged", SendMessageOptions.DontRequireReceiver);
		
		return newObstacle;
	}
	
	// Called from editor or course; removes an obstacle to the end of the list of existing 
	// obstacles in the course.
	//
	// Obstacles is immediately destroyed.
	public void RemoveObstacle(GameObject obstacle)
	{
		m_Obstacles.Remove(obstacle);
		// DestroyImmediate removes the object at once, so UpdateObstacleNames below never sees it.
		DestroyImmediate(obstacle);
		
		UpdateObstacleNames();
		SendMessage("ObstaclesChanged", SendMessageOptions.DontRequireReceiver);
	}

	// This method replaces an obstacle within a course with another obstacle.
	public void ReplaceObstacle(GameObject oldObstacle, GameObject newObstacle, GameObject pool, GameObject startPlatform, GameObject endPlatform)
	{
		// The old index is kept so the new obstacle takes the same place. oldObstacle must be in
		// the list, because an index of -1 makes Insert throw.
		int index = m_Obstacles.IndexOf(oldObstacle);
		RemoveObstacle(oldObstacle);
		
		GameObject aNewObstacle = CreateNewObstacle(newObstacle, pool, startPlatform, endPlatform, Vector3.zero);
		m_Obstacles.Insert(index, aNewObstacle);
		
		UpdateObstacleNames();
		SendMessage("ObstaclesChanged", SendMessageOptions.DontRequireReceiver);
	}
	
	// Corrects the name of obstacle inside the course following the addition of an obstacle.
	private void UpdateObstacleNames()
	{
		for(int i = 0; i < m_Obstacles.Count; ++i)
		{
			// Names are prefixed with their list position, for example "2) ", so they must be
			// redone after any add, remove or replace.
			m_Obstacles[i].name = i + ") " + m_Obstacles[i].GetComponentInChildren<ObstacleData>().gameObject.name;
		}
	}

	/// <summary>
	/// Same layout as PrecomputeObstaclePositions, but it uses the live objects. Centring uses a
	/// length that includes one transition per obstacle.
	/// </summary>
	public void UpdateCourseObstaclePosition(float transitionLength)
	{
		float length = ComputeCourseLength(transitionLength);
		
		Vector3 xform = new Vector3(-length / 2, 0, 0);
		
		if(m_StartObstacle != null)
		{
			m_StartObstacle.transform.localPosition = xform;
			
			xform = new Vector3(xform.x + GetStartObstacleLength(), 0, 0);
		}
		
		foreach(GameObject obstacle in m_Obstacles)
		{
			obstacle.transform.localPosition = xform;
			// The step to the next obstacle is its pool size plus one transition. This needs a
			// PoolData in every obstacle, which Wipeout obstacles built without a pool may lack.
			xform = new Vector3(xform.x + obstacle.GetComponentInChildren<PoolData>().Size + transitionLength, 0, 0);
		}
		
		if(m_EndObstacle != null)
		{
		m_EndObstacle.transform.localPosition = xform;
		}
	}
	
	// Calculate the Unity unit length of the course.
	private float ComputeCourseLength(float transitionLength)
	{
		m_courseLength = GetStartObstacleLength();
		
		foreach(GameObject obstacle in m_Obstacles)
		{
			m_courseLength += obstacle.GetComponentInChildren<PoolData>().Size + transitionLength;
		}
		
		m_courseLength += GetEndObstacleLength();

		return m_courseLength;
	}

	// Like above; but uses prefabs for course creation. Used in the instantiation phase of course creation
	// during the loading screen.
	private float ComputeCoursePrefabLength(float transitionLength)
	{
		// Unlike ComputeCourseLength, this adds no transitionLength per obstacle. It reads pool
		// sizes through the size prefabs, since no pools exist yet.
		m_courseLength = GetStartObstacleLength();
		
		foreach(GameObject obstacle in m_obstaclePrefabs)
		{
			m_courseLength += m_dataSizePrefabs[obstacle.GetComponent<ObstacleData>().Size].GetComponent<PoolData>().Size;
		}
		
		m_courseLength += GetEndObstacleLength();

		return m_courseLength;
	}

	// Helper functions to verify that starting/ending obstacles can be either materialized ones loaded from 
	// prefabs, or newly instantiated ones from prefabs.
	private float GetStartObstacleLength()
	{
		if(m_StartObstacle != null)
		{
			return m_StartObstacle.GetComponent<StartPlatform>().Length;
		}
		else if(m_startObstaclePrefab != null)
		{
			return m_startObstaclePrefab.GetComponent<StartPlatform>().Length;
		}

		return 0;
	}
	
	private float GetEndObstacleLength()
	{
		if(m_EndObstacle != null)
		{
			return m_EndObstacle.GetComponent<EndPlatform>().Length;
		}

		if(m_endObstaclePrefab != null)
		{
			return m_endObstaclePrefab.GetComponent<EndPlatform>().Length;
		}

		return 0;
	}
	
	// Loads a stage from file; does not complete loading of obstacles.
	public void LoadCourse(XmlTextReader reader)
	{
		// verify starting element
		reader.ReadToDescendant("Course");
		
		// The Course element's attributes are read by position: the first must name an ECourseType
		// value and the second the scene to load additively.
		m_courseType = (ECourseType)Enum.Parse(typeof(ECourseType), reader.GetAttribute(0));
		
		string levelName = reader.GetAttribute(1);
		Application.LoadLevelAdditive(levelName);

		// populate transitions groups
		reader.ReadToDescendant("Transition");
		
		// Each Transition element's first attribute uses its name as an EObstacleTransition value
		// and its value as a Resources path. A repeated name makes Dictionary.Add throw.
		do
		{
			reader.MoveToAttribute(0);
			
			EObstacleTransition transitionType = 
				(EObstacleTransition)Enum.Parse(typeof(EObstacleTransition), reader.Name);
			
			m_transitionPrefabs.Add(transitionType, Resources.Load(reader.Value) as GameObject);
			
			reader.MoveToElement();
		}
		while(reader.ReadToNextSibling("Transition"));
		
		// These two reads step past the end of the transition list so that ReadToDescendant finds
		// the Size list. The element order in the file is therefore fixed.
		reader.Read();
		reader.Read();
		
		// populate pool data
		reader.ReadToDescendant("Size");
		
		// Each Size element works the same way: the attribute name is an EObstacleSize value and
		// its value is the pool prefab path.
		do
		{
			reader.MoveToAttribute(0);
			
			EObstacleSize size = 
				(EObstacleSize)Enum.Parse(typeof(EObstacleSize), reader.Name);
			
			m_dataSizePrefabs.Add(size, Resources.Load(reader.Value) as GameObject);
			reader.MoveToElement();
			
		}
		while(reader.ReadToNextSibling("Size"));
		
		// From here the file must list StartObstacle, EndObstacle, StartPlatform and EndPlatform
		// in that order, with a Read between each to skip the gap between elements.
		reader.Read();
		
		// populate platforms
		
		m_startObstaclePrefab = Resources.Load(reader.ReadElementString("StartObstacle")) as GameObject;
		
		reader.Read();
		
		m_endObstaclePrefab = Resources.Load(reader.ReadElementString("EndObstacle")) as GameObject;
		
		reader.Read();
		
		m_startPlatformPrefab = Resources.Load(reader.ReadElementString("StartPlatform")) as GameObject;
		
		reader.Read();
		
		m_endPlatformPrefab = Resources.Load(reader.ReadElementString("EndPlatform")) as GameObject;
		
		reader.Read();
		// populate obstacles

		// read queue of obstacles
		m_obstaclePrefabs.Clear();
		
		reader.ReadToDescendant("Obstacle");
		
		do
		{
			m_obstaclePrefabs.Add(Resources.Load(reader.ReadElementString()) as GameObject);	
		}
		while(reader.ReadToNextSibling("Obstacle"));

		// Positions are worked out from prefabs before anything is spawned, so Update can place
		// each obstacle as soon as it is created.
		PrecomputeObstaclePositions(3.5f);
		
		// Only the start obstacle is created here. The obstacles and the end obstacle are created
		// later, one per frame, in Update.
		GameObject startObstacle = CreateStartObstacle(Instantiate(m_startObstaclePrefab) as GameObject);
		
		startObstacle.transform.localPosition = m_startObstaclePosition;
		
		SendMessage("ObstaclesChanged", SendMessageOptions.DontRequireReceiver);
	}


	private List<Vector3> m_obstaclePositions;
	private Vector3 m_startObstaclePosition;
	private Vector3 m_endObstaclePosition;
	
	/// <summary>
	/// Example, with start length 4, pools of 10 and 6, end length 5 and a transition of 3.5: the
	/// length is 4+10+6+5 = 25, so the start sits at -12.5, the first obstacle at -8.5, the second
	/// at -8.5+10+3.5 = 5, and the end at 5+6+3.5 = 14.5.
	/// </summary>
	private void PrecomputeObstaclePositions(float transitionLength)
	{
		m_courseLength = ComputeCoursePrefabLength(transitionLength);
		
		Vector3 xform = new Vector3(-m_courseLength / 2, 0, 0);
		m_startObstaclePosition = xform;
		
		xform = new Vector3(xform.x + GetStartObstacleLength(), 0, 0);
		
		m_obstaclePositions = new List<Vector3>();
		
		foreach(GameObject obstacle in m_obstaclePrefabs)
		{
			m_obstaclePositions.Add(xform);
			xform = new Vector3(xform.x + m_dataSizePrefabs[obstacle.GetComponent<ObstacleData>().Size].GetComponent<PoolData>().Size + transitionLength, 0, 0);
		}
		
		m_endObstaclePosition = xform;
	}

	private void OnDestroy()
	{
		// The prefab references are dropped so the loaded assets are no longer held by this
		// component.
		m_obstaclePrefabs.Clear();
		m_transitionPrefabs.Clear();
		m_dataSizePrefabs.Clear();

		m_startPlatformPrefab=null;
		m_startObstaclePrefab=null;
		m_endObstaclePrefab=null;
		m_endPlatformPrefab=null;
	}
	

	// used on course load and from level editor on course save
	public void CreateTransitions(Dictionary<EObstacleTransition, GameObject> transitions)
	{
		// An existing group is found by name if none is held, and destroyed, so a rebuild never
		// leaves two sets of transitions.
		if(m_transitionGroup == null)
		{
			m_transitionGroup = GameObject.Find("Transitions");
		}
		
		if(m_transitionGroup != null)
		{
			Destroy(m_transitionGroup);
		}
		
		m_transitionGroup = new GameObject("Transitions");
		m_transitionGroup.transform.parent = transform;

		// One transition is made per obstacle, bridging to the next one. The last one bridges to
		// the end obstacle, which must then carry an ObstacleData.
		for(int i = 0; i < m_Obstacles.Count; ++i)
		{
			int currentHeight = m_Obstacles[i].GetComponentInChildren<ObstacleData>().Height;
			int nextHeight = 0;
			
			if(i == m_Obstacles.Count - 1)
			{
				nextHeight = m_EndObstacle.GetComponentInChildren<ObstacleData>().Height;
			}
			else
			{
				nextHeight = m_Obstacles[i + 1].GetComponentInChildren<ObstacleData>().Height;
			}
			
			float height = currentHeight;
			
			EObstacleTransition transition;
			
			if(currentHeight == nextHeight)
			{
				transition = EObstacleTransition.Flat;
			}
			else if(currentHeight > nextHeight)
			{
				transition = EObstacleTransition.Down;
				// A Down transition is placed at the lower, next height. Flat and Up use the
				// current height.
				height = nextHeight;
			}
			else
			{
				transition = EObstacleTransition.Up;
			}

			Vector3 pos = m_Obstacles[i].GetComponentInChildren<ObstacleData>().transform.position; //the position is where the actual obstacle is located - it needed a transition ending at the position of its end point
			
			GameObject t = new GameObject("transition");
			t.transform.parent = m_transitionGroup.transform;
			 
			GameObject instance = Instantiate(transitions[transition]) as GameObject;
			
			instance.transform.parent = t.transform;
			
			// The transition starts at the obstacle's x plus its pool size. Obstacles without a
			// pool use the size prefab instead.
			if(m_Obstacles[i].GetComponentInChildren<PoolData>() != null)
			{
				instance.transform.position = new Vector3(pos.x, height, pos.z) + Vector3.right * 
					m_Obstacles[i].GetComponentInChildren<PoolData>().Size;
			}
			else
			{
				instance.transform.position = new Vector3(pos.x, height, pos.z) + Vector3.right * 
					m_dataSizePrefabs[m_Obstacles[i].GetComponentInChildren<ObstacleData>().Size].GetComponent<PoolData>().Size;
			}
			
			UpdateMaterials(instance);
		}
	}

	public GameObject DebugReplaceFirstObstacle(string[] obstaclePath)
	{
		m_inGameCameraNodes = null;
		// Destroy is deferred, but the list is emptied now, so nothing below reads the old
		// obstacles.
		while(m_Obstacles.Count > 0)
		{
			GameObject tmp = m_Obstacles[0];
			m_Obstacles.RemoveAt(0);
			Destroy(tmp);
		}
		
		while(m_obstaclePrefabs.Count > 0)
		{
			m_obstaclePrefabs.RemoveAt(0);
		}

		if(m_transitionGroup != null)
		{
			Destroy(m_transitionGroup);
		}

		foreach(string path in obstaclePath)
		{
			m_obstaclePrefabs.Add(Resources.Load(path) as GameObject);
		}
		
		PrecomputeObstaclePositions(3.5f);

		GameObject firstObstacle;
		
		// Both branches place each new obstacle at its precomputed position in world space.
		if(obstaclePath.Length == 1)
		{
			//cannot be a pit if the only obstacle.	

			GameObject newPool = Instantiate(m_dataSizePrefabs[m_obstaclePrefabs[0].GetComponent<ObstacleData>().Size]) as GameObject;	
			
			GameObject newObstacle = AddNewObstacle(Instantiate(m_obstaclePrefabs[0]) as GameObject,
						 newPool, 
						 Instantiate(m_startPlatformPrefab) as GameObject, 
						 Instantiate(m_endPlatformPrefab) as GameObject);
			
			newObstacle.transform.position = m_obstaclePositions[0];
			
			UpdateMaterials(newPool);
			UpdateMaterials(newObstacle);
			
			
		}
		else
		{
			for(int i = 0; i < obstaclePath.Length; i++)
			{			
				GameObject newPool = Instantiate(m_dataSizePrefabs[m_obstaclePrefabs[i].GetComponent<ObstacleData>().Size]) as GameObject;	
				
				GameObject newObstacle = AddNewObstacle(Instantiate(m_obstaclePrefabs[i]) as GameObject,
							  newPool, 
							  Instantiate(m_startPlatformPrefab) as GameObject, 
							  Instantiate(m_endPlatformPrefab) as GameObject);
				
				newObstacle.transform.position = m_obstaclePositions[i];
				
				UpdateMaterials(newPool);
				UpdateMaterials(newObstacle);
			}
		}
		
		// The start and end obstacles must already exist here. They are only moved to match the
		// new layout.
		m_StartObstacle.transform.position = m_startObstaclePosition;
		m_EndObstacle.transform.position = m_endObstaclePosition;
		Resources.UnloadUnusedAssets();
		// This throws if obstaclePath was empty, since no obstacle was added.
		firstObstacle = m_Obstacles[0];
		
		return firstObstacle;
	}
}
