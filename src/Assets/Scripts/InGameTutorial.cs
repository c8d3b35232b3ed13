using UnityEngine;
using System.Collections;
using SafeAreaHelper;
using UnityEngine.UI;
using System.Collections.Generic;

public class InGameTutorial : MonoBehaviour 
{
    public GameObject handIndicator;
    public GameObject joystick;
    public GameObject joystickTutorialArrow;
    public GameObject attackButton;
    public DelayedButton pauseButton;
    public RectTransform objectivesTracker;
    public TalkingPortraits talkingPortraits;
    int _tutorialState;

	LevelController _levelController;
	IngameTextHandler _ingameText;
	string _currentText;
	GameObject _player;
	PlayerHealthHandler _playerHealth;
	Vector3 _playerInitialPosition;
	Vector3 _joystickTutorialArrowPosition;
	Vector3 _joystickPosition;
	int _attackButtonUseCount;
	int _medkitUseCount;
	int _medkitSkillIndex;
	const float FIRST_OBJECTIVE_RADIUS = 9f;
	Objective _firstObjective;
	EliteEnemyHandler _eliteEnemy;
	bool enteredFirstObjectiveCircleEventSent;

	// Called at scene load
	void Start()
	{
		#if UNITY_EDITOR || UNITY_WEBPLAYER || UNITY_STANDALONE || UNITY_WIN
		this.enabled = false;
		this.gameObject.SetActive(false);
		return;
		#endif

		if (GameData.Instance.isTutorialCompleted()) 
		{
			this.gameObject.SetActive(false);
			return;
		}

		_levelController = LevelController.Instance;
		_medkitSkillIndex = -1;

		EquipmentIds[] ids = GameData.Instance.getActiveSkills();
		for (int i = 0; i < ids.Length; i++) 
		{
			if(ids[i] == EquipmentIds.HEALTH_PACK)
			{
				_medkitSkillIndex = i;
				break;
			}
		}
		

		if (!GameData.Instance.tutorialFirstGameplayCompleted && GameData.Instance.getSessionLevel() == 0) 
		{
			SWRVE.SendEvent ("tutorial.startTutorial");
			_tutorialState = 1;
			_levelController.getSlot(0).gameObject.SetActive(false);
			_levelController.getSlot(1).gameObject.SetActive(false);
			_levelController.getSlot(2).gameObject.SetActive(false);
			objectivesTracker.anchoredPosition = new Vector2(500f, 0f);
		} 
		else if(!GameData.Instance.tutorialMedkitGameplayCompleted && _medkitSkillIndex > 0)
		{
			_tutorialState = 100;
			_medkitUseCount = GameData.Instance.getItemUsed(_medkitSkillIndex);
		}

		_joystickTutorialArrowPosition = joystickTutorialArrow.transform.position;
		_joystickPosition = joystick.transform.position;

		_player = GameObject.FindGameObjectWithTag("Player");
		_ingameText = _player.GetComponent<IngameTextHandler>();
		_playerInitialPosition = _player.transform.position;

		_playerHealth = _player.GetComponent<PlayerHealthHandler>();
		_playerHealth.setMinHealth(_playerHealth.getMaxHealth() * 0.25f);
	}

	void LateUpdate()
	{
		if(_medkitSkillIndex >=0)
		{
			if(!GameData.Instance.tutorialMedkitGameplayCompleted)
			{
				if(GameData.Instance.getItemUsed(_medkitSkillIndex) > _medkitUseCount)
				{
					GameData.Instance.tutorialMedkitGameplayCompleted = true;
					GameData.Instance.savePlayerData();
				}
			}
		}
		
		switch(_tutorialState)
		{
			case 1:
				initMoveStickToRun();
				break;
			case 2:
				moveStickToRun();
				break;
			case 3:
				followTheArrowIndicator();
				break;
			case 4:
				ambush(30f, 3f, 2f, 3);
				break;
			case 5:
				break;
			case 6:
				showTapToShot();
				break;
			case 7:
				tapToShot();
				break;
			case 8:
				showTurretButton();
				break;
			case 9:
				break;
			case 10:
				placeTurret();
				break;
			case 11:
				stayInTheCircle();
				break;
			case 12:
				followTheArrowIndicator();
				break;
			case 13:
				ambush(18.5f, 3f, 2f, 5);
				break;
			case 14:
				break;
			case 15:
				showUseGrenade();
				break;
			case 16:
				useGrenade();
				break;
			case 17:
				followTheArrowIndicator();
				break;
			case 18:
				showKillElite();
				break;
			case 19:
				killElite();
				break;
			case 20:
				followTheArrowIndicator();
				break;
			case 21:
				waitForRescue();
				break;
			case 22:
				rescued();
				break;
			case 100: 
				showMedkitButton();
				break;
			case 101:
				break;
			case 102:
				useMedkit();
				break;
		}

		if(_ingameText.getText() == string.Empty && _currentText != string.Empty)
		{
			showText(_currentText);
		}
	}

	void showText(string text)
	{
		_currentText = text;
		_ingameText.showText(_currentText, 0f);
	}

	void setHandIndicatorUIPosition(GameObject uiItem, bool hideHand = false)
	{
		if(handIndicator)
		{
			handIndicator.SetActive(true);
			handIndicator.GetComponent<TutorialHandHandler>().setUIPosition(uiItem, hideHand);
		}
	}

	void lockActionButtons()
	{
		attackButton.GetComponent<Button>().interactable = false;
		for (int i = 0; i < 3; i++)
		{
			_levelController.getSlot(i).setButtonInteractable(false);
		}
	}

	void unlockActionButtons()
	{
		attackButton.GetComponent<Button>().interactable = true;
		for (int i = 0; i < 3; i++)
		{
			_levelController.getSlot(i).setButtonInteractable(true);
		}
	}

	void focusAttackButton()
	{
		lockActionButtons();
		attackButton.GetComponent<Button>().interactable = true;
	}

	void focusSkillButton(int skillIndex)
	{
		lockActionButtons();
		_levelController.getSlot(skillIndex).setButtonInteractable(true);
	}

	void initMoveStickToRun()
	{
		if(_player.activeSelf)
		{
            _tutorialState++;

            showTutorialBar(false);
            talkingPortraits.SetText(Localizer.text("TUTORIAL_MOVE_STICK"));
            joystickTutorialArrow.SetActive(true);

            SWRVE.SendEvent("tutorial.walkingInfo");
            SWRVE.SendUserAttributes();
        }
    }
			
	void moveStickToRun()
	{
		if (_joystickPosition != joystick.transform.position)
		{
			_joystickPosition = joystick.transform.position;
			_joystickTutorialArrowPosition = _joystickPosition;
		}
		float factor = 1f * Mathf.Sin ( Mathf.PI * ((Time.time*0.5f) % 0.5f) );
		float angle = joystickTutorialArrow.transform.eulerAngles.z * Mathf.PI / 180;
		float tX = _joystickTutorialArrowPosition.x - factor *  Mathf.Sin (angle);
		float tY = _joystickTutorialArrowPosition.y + factor *  Mathf.Cos (angle);
		joystickTutorialArrow.transform.position = new Vector3 (tX, tY, _joystickTutorialArrowPosition.z);
		float distanceToPlayer = (_player.transform.position - _playerInitialPosition).sqrMagnitude;
		if (distanceToPlayer > 2f) 
		{
			_tutorialState++;

            _ingameText.hideText();
            joystickTutorialArrow.SetActive(false);
            hideTutorialBar(false);
            
            Hashtable paramNotMove = new Hashtable();
            paramNotMove.Add ("easeType", iTween.EaseType.easeInSine);
            paramNotMove.Add ("x", 0f - ScreenHelper.SafeArea.x);
            paramNotMove.Add("time", 1f);
            paramNotMove.Add ("isrect", true);
            
            iTween.MoveTo (objectivesTracker.gameObject, paramNotMove);

            SWRVE.SendEvent ("tutorial.walkingStick");
            SWRVE.SendUserAttributes ();
        }
    }

    void followTheArrowIndicator()
    {
        _tutorialState++;
        showText(Localizer.text("TUTORIAL_FOLLOW_FOOTSTEPS"));
    }

    IEnumerator spawnEnemies(int numEnemies, float spawnRadius, float distaneToPlayer)
	{
		int lastAngle = 0;
        float colliderRadius = 0f;
		int terrainLayer = LayerMask.NameToLayer ("TerrainPlane");
        
        for (int i = 0; i < numEnemies; i++) 
		{
            GameObject enemy = EnemyConfig.getFromPool (EnemyIds.ENEMY_ZOMBIE_PLAIN);

            if (colliderRadius == 0f)
            {
                Collider col = enemy.GetComponent<Collider>();
                if (col)
                {
                    colliderRadius = col.bounds.size.x;
                    if (col.bounds.size.z > colliderRadius)
                    {
                        colliderRadius = col.bounds.size.z;
                    }
                }
            }

            Vector3 spawnPoint = Vector3.zero;
            for (int angle = lastAngle; angle <= 360; angle += 10)
            {
                spawnPoint = _player.transform.position + Quaternion.AngleAxis(angle, Vector3.up) * _player.transform.forward * spawnRadius * distaneToPlayer + Vector3.up * 20f;
                RaycastHit hit;
                if (Physics.SphereCast(spawnPoint, 1f + colliderRadius, Vector3.down, out hit))
                {
                    if (hit.collider.gameObject.layer == terrainLayer)
                    {
                        spawnPoint = hit.point;
                        lastAngle += 10;
                        break;
                    }
                }

                // If no position around player is free to spawn, try a further distance
                if (angle == 360)
                {
                    spawnRadius++;
                    angle = lastAngle;
                }
            }

			if (enemy) 
			{
                GameData.Instance.IncreaseEnemySpawnCount ();
                enemy.transform.position = spawnPoint;
                
                yield return CoroutineUtils.General.WaitFor50Ms;
            }
		}
	}

    IEnumerator spawnEnemiesForGranade(int numEnemies, float spawnRadius, float distanceToPlayer)
    {
        int lastAngle = 0;
        float colliderRadius = SpawnerUtils.GetCheckRadiusForEnemy(EnemyIds.ENEMY_ZOMBIE_PLAIN);
        
        for (int i = 0; i < numEnemies; i++)
        {
            for (int u = lastAngle; u <= 40; u += 5)
            {
                Vector3 spawnPoint = _player.transform.position + Quaternion.AngleAxis(u, Vector3.up) * _player.transform.forward * distanceToPlayer * spawnRadius;
                if (SpawnerUtils.CanSpawnAtGivenPosition(spawnPoint, colliderRadius))
                {
                    lastAngle += 5;

                    SpawnerUtils.SpawnEnemy(spawnPoint, EnemyIds.ENEMY_ZOMBIE_PLAIN);

                    break;
                }                
            }

            yield return CoroutineUtils.Realtime.WaitFor50Ms;
        }
    }

	void showTutorialBar(bool cameraZoom = true)
	{
		showText(string.Empty);
		iTween.Stop(this.gameObject);
		talkingPortraits.ShowTalkingHead();
    }

	void hideTutorialBar(bool cameraZoom = true)
	{
		iTween.Stop(this.gameObject);
        talkingPortraits.HideTalkingHead(1f);
    }

	IEnumerator stopGameCoroutine(float delay)
	{
		yield return new WaitForSecondsRealtime(delay);
		Time.timeScale = 0;
		_tutorialState++;
	}

	void stopGame(float delay)
	{
		pauseButton.interactable = false;
		StartCoroutine(stopGameCoroutine(delay));
	}

	void startGame()
	{
		_player.GetComponent<PlayerController>().enablePlayer();
		handIndicator.SetActive(false);
		Time.timeScale = 1;
		pauseButton.interactable = true;
	}

	float sqrDistanceFisrtObjective()
	{
		if(_firstObjective)
		{
			return (_player.transform.position - _firstObjective.transform.position).sqrMagnitude;
		}
		return 99999f;
	}

	float distanceToCurrentObjective()
	{
		GameObject objective = MissionController.Instance.getCurrentObjectiveGameObject();

		if (objective)
		{
			return (_player.transform.position - objective.transform.position).sqrMagnitude;
		}

		return 99999f;
	}

	void ambush(float distanceToObjective, float distanceToPlayer, float spawnRadius, int numEnemies)
	{
		if(distanceToObjective < 0f || distanceToCurrentObjective() < distanceToObjective * distanceToObjective) 
		{
            _tutorialState++;
            showTutorialBar();
            if (_tutorialState == 5)
            {
                talkingPortraits.SetText(Localizer.text("TUTORIAL_HOLD_TO_SHOT"));
                StartCoroutine(spawnEnemies(numEnemies, spawnRadius, distanceToPlayer));

                SWRVE.SendEvent("tutorial.shot");
                SWRVE.SendUserAttributes();
            }
            else
            {
                talkingPortraits.SetText(Localizer.text("TUTORIAL_USE_GRENADE"));
                StartCoroutine(spawnEnemiesForGranade(numEnemies, spawnRadius, distanceToPlayer));
            }

            _player.GetComponent<PlayerController>().disablePlayer(true);
			_player.GetComponent<AttackHandler>().preventAttacks = false;

			stopGame(1f);
		}
	}

	void showTapToShot()
	{
		_tutorialState++;

		_attackButtonUseCount = attackButton.GetComponent<AttackButton>().getClickCount();
		setHandIndicatorUIPosition(attackButton);
		focusAttackButton();
	}

	void tapToShot()
	{
		if (attackButton.GetComponent<AttackButton>().getClickCount() > _attackButtonUseCount) 
		{
			_tutorialState++;
			startGame();
            hideTutorialBar();

            showText(Localizer.text("TUTORIAL_FOLLOW_FOOTSTEPS"));
			unlockActionButtons();

			SWRVE.SendEvent ("tutorial.enemies1");
			SWRVE.SendUserAttributes ();
		}
		_firstObjective = MissionController.Instance.getCurrentObjectiveGameObject().GetComponent<Objective>();
	}

	void showUseGrenade()
	{
		_tutorialState++;
		_levelController.getSlot(0).gameObject.SetActive(true);
		setHandIndicatorUIPosition(_levelController.getSlot(0).gameObject);
		focusSkillButton(0);

		SWRVE.SendEvent ("tutorial.enemies2");
		SWRVE.SendUserAttributes ();

		SWRVE.SendEvent ("tutorial.granadeInfo");
		SWRVE.SendUserAttributes ();
	}

	void useGrenade()
	{
		if (_levelController.getSlot(0).isInCooldown()) 
		{
			_tutorialState++;
			startGame();
            hideTutorialBar();
			unlockActionButtons();

			SWRVE.SendEvent ("tutorial.granadeTap");
			SWRVE.SendUserAttributes ();
		}
	}

	void stayInTheCircle()
	{
		float distanceFirstObjective = sqrDistanceFisrtObjective();
		if(distanceFirstObjective > FIRST_OBJECTIVE_RADIUS * FIRST_OBJECTIVE_RADIUS)
		{
			showText(Localizer.text("TUTORIAL_ENTER_THE_CIRCLE"));
		}
		else
		{
			if(!enteredFirstObjectiveCircleEventSent)
			{
				SWRVE.SendEvent ("tutorial.objectiveCircle");
				SWRVE.SendUserAttributes ();
				enteredFirstObjectiveCircleEventSent = true;
			}
			showText(Localizer.text("TUTORIAL_STAY_IN_THE_CIRCLE"));
		}

		if(MissionController.Instance.getCurrentObjectiveGameObject() != _firstObjective.gameObject)
		{
            _tutorialState++;

            SWRVE.SendEvent("tutorial.objective1Done");
            SWRVE.SendUserAttributes();
        }
    }

	void showTurretButton()
	{
		const float distanceToObjective = 10f;
		if(sqrDistanceFisrtObjective() < distanceToObjective * distanceToObjective) 
		{
            _tutorialState++;
            showTutorialBar();
            talkingPortraits.SetText(Localizer.text("TUTORIAL_TAP_TO_DEPLOY_TURRET"));

            _levelController.getSlot(1).gameObject.SetActive(true);
			setHandIndicatorUIPosition(_levelController.getSlot(1).gameObject);
			focusSkillButton(1);

			_player.GetComponent<PlayerController>().disablePlayer(false);
			_player.GetComponent<AttackHandler>().preventAttacks = false;

			SWRVE.SendEvent("tutorial.turretInfo");
			SWRVE.SendUserAttributes();

			stopGame(1f);
		}
	}

	void placeTurret()
	{
		if(_levelController.getSlot(1).getInstanceCount() == 1)
		{
			_tutorialState++;

            startGame();
            hideTutorialBar();
            unlockActionButtons();

            SWRVE.SendEvent("tutorial.turretTap");
            SWRVE.SendUserAttributes();
        }
    }

    IEnumerator delayStep(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        _tutorialState++;
    }

    void showKillElite()
    {
        if (_eliteEnemy == null)
        {
            _eliteEnemy = FindObjectOfType<EliteEnemyHandler>();
        }

        if (_eliteEnemy)
        {
            float distanceToElite = (_eliteEnemy.transform.position - _player.transform.position).sqrMagnitude;
            if (distanceToElite < 400f)
            {
                _tutorialState++;
                showText(Localizer.text("TUTORIAL_KILL_THE_ELITE"));

                SWRVE.SendEvent("tutorial.elite_info");
                SWRVE.SendUserAttributes();
            }
        }
    }

    void killElite()
    {
        if (MissionController.Instance.getCurrentObjectiveGameObject().GetComponent<KillEliteEnemy>() == null)
        {
            _tutorialState++;
            showText(string.Empty);

            SWRVE.SendEvent("tutorial.objective2Done");
            SWRVE.SendUserAttributes();
        }
    }

    void waitForRescue()
    {
        if (MissionController.Instance.getCurrentObjectiveProgress() > 0)
        {
            _tutorialState++;

            showText(Localizer.text("TUTORIAL_WAIT_FOR_RESCUE"));

            SWRVE.SendEvent("tutorial.evacuate_start");
            SWRVE.SendUserAttributes();
        }
    }

    void rescued()
    {
        if (MissionController.Instance.getCurrentObjectiveProgress() <= 0)
        {
            _tutorialState++;
            showText(string.Empty);
            GameData.Instance.tutorialFirstGameplayCompleted = true;
            GameData.Instance.savePlayerData();
        }
    }

    void showMedkitButton()
	{
		if(_medkitSkillIndex < 0 || GameData.Instance.getItemUsed(_medkitSkillIndex) > _medkitUseCount)
		{
			return;
		}
		if(_playerHealth) 
		{
			if(_playerHealth.getHealth() > 0f && _playerHealth.getHealthPercentage() < 0.8f) 
			{
				_tutorialState++;
				showTutorialBar();

				talkingPortraits.SetText(Localizer.text("TUTORIAL_USE_MEDKIT"));

				_levelController.getSlot(_medkitSkillIndex).gameObject.SetActive(true);
				setHandIndicatorUIPosition(_levelController.getSlot(_medkitSkillIndex).gameObject);
				focusSkillButton(_medkitSkillIndex);

				_player.GetComponent<PlayerController>().disablePlayer(false);
				_player.GetComponent<AttackHandler>().preventAttacks = false;
				_playerHealth.setHitEffectIntensity(0.5f);

				stopGame(1f);
			}
		}
	}

	void useMedkit()
	{
		if(_levelController.getSlot(_medkitSkillIndex).isInCooldown())
		{
			_tutorialState++;
			_playerHealth.setHitEffectIntensity(0f);

			startGame();
            hideTutorialBar();
            unlockActionButtons();
		}
	}
}
