/*
 * Runs a single-screen cooking game. CBInfo is a recipe grid: each dish row and ingredient column
 * holds the dish that mix produces, or -1 for an explosion. CBReveal marks which cells the player
 * has already seen. Update counts down the order, mixing and restock timers. OnGUI draws the
 * screen for the current gamestate string and handles every click, moving through "title",
 * "tutorial", "gameplay", "nextlevel" and "gameover". SetStage loads each level's numbers and
 * calls BuildBook to reroll the grid, so the grid, stock, orders and score reset together.
 * GameOrder holds one ticket's target dish, payout and remaining time.
 */
using UnityEngine;
using System.Collections.Generic;

public class CookBook : MonoBehaviour {
	public bool DEBUG_SHOW_RECIPES;
	/// <summary>
	/// Indexed [current dish][ingredient]. Start sizes it MAX_DIFFICULTY by MAX_COMPLEXITY, but
	/// only the first difficulty rows and complexity columns are drawn or clicked.
	/// </summary>
	public int[][] CBInfo; //2D
	/// <summary>
	/// Same shape as CBInfo. A true cell makes OnGUI draw that recipe result on the cheat sheet.
	/// </summary>
	public bool[][] CBReveal;
	/// <summary>
	/// Number of dish kinds in play (grid rows). Must stay within MAX_DIFFICULTY or BuildBook
	/// refuses to build.
	/// </summary>
	public int difficulty;
	/// <summary>
	/// Number of ingredients in play (grid columns). Must stay within MAX_COMPLEXITY.
	/// </summary>
	public int complexity;
	public int MAX_DIFFICULTY;
	public int MAX_COMPLEXITY;
	/// <summary>
	/// Set when a mix yields -1. While true, the ingredient buttons are replaced by a single reset
	/// button.
	/// </summary>
	public bool exploded;
	/// <summary>
	/// Index into dishes for the dish being built. Resets return it to 0, and it is -1 after an
	/// explosion, when no dish image is drawn.
	/// </summary>
	public int dish;
	public Texture2D redX;
	public Texture2D bartex;
	public Texture2D bgTex;
	public Texture2D titlecard;

	public Texture2D[] dishes;
	public Texture2D[] components;
	public GUIStyle ticketStyle;
	public GUIStyle noStyle;
	public GUIStyle moneyStyle;
	public GUIStyle tutStyle;

	/// <summary>
	/// Seconds until the next order is created during gameplay.
	/// </summary>
	public float cooldown_order;
	/// <summary>
	/// Set to 0.5 after each mix. Further mixes are refused until Update brings it back to 0 or
	/// below.
	/// </summary>
	public float cooldown_ingredient;
	/// <summary>
	/// Per-ingredient stock and restock timers, one slot per possible ingredient (MAX_COMPLEXITY).
	/// </summary>
	private int[] ingredient_quantity;
	private float[] cooldown_restock;

	public List <GameOrder> orders = new List<GameOrder>();

	public int money;
	public int money_to_next;
	public int tipbonus;

	/// <summary>
	/// Counts mixes since the dish was last reset or served. Serving a matching order turns it into
	/// satisfaction.
	/// </summary>
	public int flavor;
	public int gamelevel;
	public string gamestate;
	public int tutorialstep;

	/// <summary>
	/// Cell size and step used to lay out the cheat-sheet grid.
	/// </summary>
	private int SPACING_x = 50;
	private int SPACING_y = 50;
	private int SPACING_width = 50;
	private int SPACING_height = 50;

	float diff_OrderCDMin;
	float diff_OrderCDMax;
	/// <summary>
	/// The game is over once satisfaction falls to this value or below.
	/// </summary>
	int diff_FireThreshold;
	/// <summary>
	/// Raised by flavorful serves, with a cap of 10. Lowered by expired or wrong orders.
	/// </summary>
	int satisfaction;


	// Use this for initialization
	void Start () {
		Debug.Log("Starting Cookbook");
		Debug.Log("Creating CBInfo");
		// The arrays must exist before BuildBook, which writes every cell. If the inspector values
		// fail BuildBook's checks, the grid keeps its default zeros until tutorial step 0 rebuilds
		// it.
		CBInfo = new int[MAX_DIFFICULTY][];
		Debug.Log("Creating CBReveal");
		CBReveal = new bool[MAX_DIFFICULTY][];
		Debug.Log("Creating Subarrays");
		for (int i = 0; i < MAX_DIFFICULTY; i++)
		{
			CBInfo[i] = new int[MAX_COMPLEXITY];
			CBReveal[i] = new bool[MAX_COMPLEXITY];
		}
		Debug.Log("BuildBook()");
		BuildBook(difficulty, complexity);
		gamelevel = 0;
		money = 0;
		money_to_next = 500;
		cooldown_ingredient = 0.0f;
		cooldown_order = 0.0f;
		diff_OrderCDMin = 3.0f;
		diff_OrderCDMax = 7.0f;
		gamestate = "title";

		// Every ingredient starts fully stocked at 10, with no restock running.
		cooldown_restock = new float[MAX_COMPLEXITY];
		ingredient_quantity = new int[MAX_COMPLEXITY];
		for (int i = 0; i < MAX_COMPLEXITY; i++)
		{
			Debug.Log("InitLoop");
			cooldown_restock[i] = 0.0f;
			ingredient_quantity[i] = 10;
		}
		tipbonus = 0;
		flavor = 0;
		tutorialstep = 0;

	}
	
	// Update is called once per frame
	void Update () {
		// The tutorial ticks only the mixing and restock timers. Order timers are not advanced, so
		// tutorial tickets never expire.
		if (gamestate == "tutorial")
		{
			cooldown_ingredient -= Time.deltaTime;
			for (int i = 0; i < MAX_COMPLEXITY; i++)
			{
				// The > 0 guard means the refill to 10 happens once, on the frame the timer
				// crosses zero, not every frame afterwards.
				if (cooldown_restock[i] > 0.0f)
				{
					cooldown_restock[i] -= Time.deltaTime;
					if (cooldown_restock[i] <= 0.0f)
						ingredient_quantity[i] = 10;
				}
			}
		}

		if (gamestate == "gameplay")
		{
			// An expired order costs its value and one satisfaction point. The i-- after RemoveAt
			// keeps the loop from skipping the order that shifts into slot i.
			for (int i = 0; i < orders.Count; i++)
			{
				orders[i].UpdateTimer ();
				if (orders[i].timeleft <= 0.0f)
				{
					money -= orders[i].value;
					orders.RemoveAt(i);
					i--;
					satisfaction--;
				}
			}

			cooldown_ingredient -= Time.deltaTime;
			cooldown_order -= Time.deltaTime;
			for (int i = 0; i < MAX_COMPLEXITY; i++)
			{
				if (cooldown_restock[i] > 0.0f)
				{
					cooldown_restock[i] -= Time.deltaTime;
					if (cooldown_restock[i] <= 0.0f)
						ingredient_quantity[i] = 10;
				}
			}

			// New tickets get difficulty*3 seconds, so 9 s at difficulty 3. The next order then
			// waits a random time between the stage's min and max.
			if (cooldown_order <= 0.0f)
			{
				orders.Add (new GameOrder(difficulty, difficulty*3.0f));
				cooldown_order = Random.Range(diff_OrderCDMin,diff_OrderCDMax);
			}
		}
	}

	void OnGUI()
	{
		// The background is drawn first in every state. All layout uses fixed coordinates on an
		// 800x600 area.
		GUI.DrawTexture(new Rect(0, 0, 800, 600), bgTex);

		if (gamestate == "title")
		{
			GUI.DrawTexture(new Rect(0, 0, 800, 600), titlecard);
			if (GUI.Button(new Rect(350, 300, 100, 150), "Start\nGame", ticketStyle))
			{
				gamestate = "tutorial";
			}
		}

		else if (gamestate == "tutorial")
		{
			// Tutorial layers build up: each step threshold adds more of the gameplay UI, and
			// later steps keep everything shown earlier.
			if (tutorialstep >= 1)
			{
				if (dish != -1)
					GUI.DrawTexture(new Rect( 500, 250, 200, 200), dishes[dish]);
				for (int j = 0; j < complexity; j++)
				{
					GUI.DrawTexture(new Rect(100 + (SPACING_x * j), 150, SPACING_width, SPACING_height), components[j]);
				}
				for (int i = 0; i < difficulty; i++)
				{
					GUI.DrawTexture(new Rect(30, 200 + (SPACING_y * i), SPACING_width, SPACING_height), dishes[i]);
					
					for (int j = 0; j < complexity; j++)
					{
						
						// A revealed cell shows the resulting dish icon, or redX for a mix that
						// explodes.
						if (CBReveal[i][j])
						{
							if (CBInfo[i][j] != -1)
								GUI.DrawTexture(new Rect(100 + (SPACING_x * j), 200 + (SPACING_y * i), SPACING_width, SPACING_height), dishes[CBInfo[i][j]]);
							else
								GUI.DrawTexture(new Rect(100 + (SPACING_x * j), 200 + (SPACING_y * i), SPACING_width, SPACING_height), redX);
						}
					}
				}
			}

			if (tutorialstep >= 2)
			{
				if (!exploded)
				{
					for (int j = 0; j < complexity; j++)
					{
						if (GUI.Button (new Rect (380 + (j * 80), 450, 75, 75), components[j], noStyle))
						{
							// There is no restock check here, but starting a restock sets the
							// quantity to 0, so the stock test blocks mixing until the refill.
							if (ingredient_quantity[j] > 0 && cooldown_ingredient <= 0.0f)
							{
								flavor++;
								ingredient_quantity[j]--;
								// The cell is revealed before dish changes because the index must
								// use the dish being mixed into, not the result.
								CBReveal[dish][j] = true;
								dish = CBInfo[dish][j];
								cooldown_ingredient = 0.5f;
								if (dish == -1)
									exploded = true;
							}
						}
						GUI.Label (new Rect (380 + (j * 80), 450, 75, 75), "x" + ingredient_quantity[j], noStyle);
						
						// The restock button appears only when no restock is running and stock is
						// below full. Clicking it empties the stock, and Update refills it after 5
						// s.
						if (cooldown_restock[j] <= 0.0f && ingredient_quantity[j] < 10)
						{
							if (GUI.Button(new Rect(380 + (j * 80), 530, 75, 50), "RESTOCK!"))
							{
								cooldown_restock[j] = 5.0f;
								ingredient_quantity[j] = 0;
							}
						}
						else if (cooldown_restock[j] > 0.0f)
						{
							GUI.color = Color.black;
							GUI.DrawTexture(new Rect(380 + (j * 80), 530, 75, 25), bartex);
							GUI.color = Color.gray;
							// The gray bar shrinks from 75 px to 0 as the restock timer runs down
							// from 5 s.
							GUI.DrawTexture(new Rect(380 + (j * 80), 530, (75 * (cooldown_restock[j]/5.0f)), 25), bartex);
							GUI.color = Color.white;
							GUI.Label(new Rect(380 + (j * 80), 530, 75, 25), "Restocking...");
						}
						
					}
				}

				else if (exploded)
				{
					// Resetting returns to dish 0 and drops the accumulated flavor.
					if (GUI.Button (new Rect (380, 450, 400, 75), "It blew up! Click for new mush!"))
					{
						dish = 0;
						flavor = 0;
						exploded = false;
					}
				}
			}

			if (tutorialstep >= 6) //Orders
			{
				if (orders.Count > 0)
				{
					// Only the first ticket is clickable in the tutorial, and a click with the
					// wrong dish does nothing.
					if (GUI.Button(new Rect(500, -5, 69, 100), dishes[orders[0].requirement], ticketStyle))
					{
						if (dish == orders[0].requirement)
						{
							money += orders[0].value;
							money_to_next = 50; //Because the tutorial should end quickly
							orders.RemoveAt(0);
							dish = 0;
							tutorialstep++;
						}
					}
				}
			}

			if (tutorialstep >= 7)
			{
				GUI.color = Color.black;
				GUI.DrawTexture(new Rect(475, 150, 200, 25), bartex);
				GUI.color = new Color(0.2f, 1.0f, 0.5f);
				GUI.Label(new Rect(475, 125, 200, 50), "Earned: $" + money, moneyStyle);
				// The fill is money/money_to_next of 200 px. For example, 25 of 50 gives 100 px.
				GUI.DrawTexture(new Rect (475, 150, (int)(200.0f * ((float)money/money_to_next)), 25), bartex);
				GUI.color = Color.white;
				
			}

			if (tutorialstep >= 8)
			{
				GUI.color = Color.black;
				GUI.DrawTexture(new Rect(475, 200, 200, 25), bartex);
				if (satisfaction > 0)
					GUI.color = new Color(0.1f, 0.7f, 0.1f);
				else if (satisfaction < 0)
					GUI.color = new Color(0.7f, 0.1f, 0.1f);
				else
					GUI.color = new Color(0.7f, 0.7f, 0.1f);
				GUI.Label(new Rect(475, 175, 200, 50), "Customer Satisfaction:", moneyStyle);
				// Maps satisfaction from the threshold up to 10 onto 0..200 px. With threshold -5,
				// a satisfaction of 0 gives 200*5/15, about 66 px.
				GUI.DrawTexture(new Rect (475, 200, (int)(200.0f * ((float)(satisfaction-diff_FireThreshold)/(10-diff_FireThreshold))), 25), bartex);
				GUI.color = Color.white;
				
			}

			// Skipping jumps straight to level 0 gameplay through SetStage, which rebuilds the
			// grid and resets stock and score.
			if (GUI.Button(new Rect(0, 550, 100, 50), "Skip Tutorial"))
			{
				gamelevel = 0;
				SetStage ();
				gamestate = "gameplay";
			}

			// Each case draws one text bubble, and clicking the bubble advances tutorialstep,
			// which unlocks the layers above on the next frame.
			switch(tutorialstep)
			{
			case 0:
				// This rebuilds the grid every frame while on step 0, so the grid used later is
				// whichever roll was made on the last frame before the click.
				difficulty = 3;
				complexity = 2;
				BuildBook(difficulty, complexity); 
				if (GUI.Button(new Rect(250, 250, 300, 100), "Because capitalism, your boss has opened a restaurant that caters to the cravings of the beings from The Otherside.\n\n [click these bubbles to advance]", tutStyle))
					tutorialstep++;
				break;
			case 1:
				if (GUI.Button(new Rect(250, 250, 300, 100), "You, of course, know absolutely NOTHING about Otherside cuisine, or how it's cooked. But, customers are already lined up out the door, so you better learn quick!", tutStyle))
					tutorialstep++;
				break;
			case 2:
				if (GUI.Button(new Rect(450, 350, 300, 100), "Your boss instructed you to \"mix this stuff until it looks right\". ", tutStyle))
					tutorialstep++;
				break;
			case 3:
				// Advancing past this bubble reveals every cell except the ones that explode.
				if (GUI.Button(new Rect(450, 250, 300, 100), "Ingredients from Otherside morph dishes into other dishes, starting with this tasteless slime.", tutStyle))
				{
					tutorialstep++;
					for (int i = 0; i < difficulty; i++)
					{
						for (int j = 0; j < complexity; j++)
						{
							if (CBInfo[i][j] != -1)
								CBReveal[i][j] = true;
						}
					}
				}
				break;
			case 4:
				// Advancing reveals all cells, explosions included, and forces the exploded state
				// so the player sees the reset button.
				if (GUI.Button(new Rect(50, 350, 300, 100), "After every mix, the results will be recorded on your cheat sheet here. After each level, the sheet is erased because the combinations have changed!", tutStyle))
				{
					tutorialstep++;
					exploded = true;
					dish = -1;
					for (int i = 0; i < difficulty; i++)
					{
						for (int j = 0; j < complexity; j++)
						{
							CBReveal[i][j] = true;
						}
					}
				}
				break;
			case 5:
				if (GUI.Button(new Rect(250, 250, 300, 100), "Some mixes cause your creation to violently explode. You'll have to start your dish over if that happens.", tutStyle))
				{
					tutorialstep++;
					// The tutorial ticket gets 10000 seconds, and the dish returns to the starting
					// dish so it can be built.
					orders.Add ( new GameOrder(difficulty, 10000.0f));
					exploded = false;
					dish = 0;
				}
				break;
			case 6:
				if (GUI.Button(new Rect(150, 0, 300, 100), "Orders will consistently come in through the wire. Make the dish by clicking the ingredients, and then click the order when it matches!", tutStyle))
				{
					tutorialstep++;
				}
				break;
			case 7:
				if (GUI.Button(new Rect(250, 250, 300, 100), "Each correct order will earn you some cash. You'll earn more money for completing dishes quickly. Your shift ends when you fill the income bar.", tutStyle))
				{
					tutorialstep++;
					// Satisfaction and the threshold are given values here so the satisfaction bar
					// that step 8 shows has defined numbers.
					satisfaction = 0;
					diff_FireThreshold = -5;
				}
				break;
			case 8:
				if (GUI.Button(new Rect(250, 250, 300, 100), "More ingredients added to a dish yields more flavor! Flavorful dishes will increase customer satisfaction!", tutStyle))
				{
					tutorialstep++;
				}
				break;
			case 9:
				if (GUI.Button(new Rect(250, 250, 300, 100), "Sending the wrong dish, or failing to fulfill an order will LOSE you money and customer satisfaction! If your customers become too dissatisfied, you'll be fired!", tutStyle))
				{
					tutorialstep++;
				}
				break;
			case 10:
				if (GUI.Button(new Rect(450, 350, 300, 100), "If you run out of ingredients, you'll have to restock them. This takes some time, during which you cannot use that ingredient!", tutStyle))
				{
					tutorialstep++;
				}
				break;
			case 11:
				if (GUI.Button(new Rect(450, 350, 300, 100), "Ready to jump in? Good luck!", tutStyle))
				{
					// Same transition as the skip button.
					gamelevel = 0;
					SetStage ();
					gamestate = "gameplay";
				}
				break;
			}
				
				
			}

		else if (gamestate == "gameplay")
		{
			GUI.color = Color.black;
			GUI.DrawTexture(new Rect(475, 150, 200, 25), bartex);
			GUI.color = new Color(0.2f, 1.0f, 0.5f);
			GUI.Label(new Rect(475, 125, 200, 50), "Income: $" + money, moneyStyle);
			// Same income bar as the tutorial, filling toward this stage's money_to_next.
			GUI.DrawTexture(new Rect (475, 150, (int)(200.0f * ((float)money/money_to_next)), 25), bartex);
			GUI.color = Color.white;

			GUI.Label(new Rect(475, 175, 200, 50), "Customer Satisfaction:" + satisfaction, moneyStyle);
			GUI.color = Color.black;
			GUI.DrawTexture(new Rect(475, 200, 200, 25), bartex);
			if (satisfaction > 0)
				GUI.color = new Color(0.1f, 0.7f, 0.1f);
			else if (satisfaction < 0)
				GUI.color = new Color(0.7f, 0.1f, 0.1f);
			else
				GUI.color = new Color(0.7f, 0.7f, 0.1f);
			GUI.DrawTexture(new Rect (475, 200, (int)(200.0f * ((float)(satisfaction-diff_FireThreshold)/(10-diff_FireThreshold))), 25), bartex);
			GUI.color = Color.white;

			if (dish != -1)
				GUI.DrawTexture(new Rect( 500, 250, 200, 200), dishes[dish]);
			for (int j = 0; j < complexity; j++)
			{
				GUI.DrawTexture(new Rect(100 + (SPACING_x * j), 150, SPACING_width, SPACING_height), components[j]);
			}
			for (int i = 0; i < difficulty; i++)
			{
				GUI.DrawTexture(new Rect(30, 200 + (SPACING_y * i), SPACING_width, SPACING_height), dishes[i]);

				for (int j = 0; j < complexity; j++)
				{
					
					if (CBReveal[i][j])
					{
						if (CBInfo[i][j] != -1)
							GUI.DrawTexture(new Rect(100 + (SPACING_x * j), 200 + (SPACING_y * i), SPACING_width, SPACING_height), dishes[CBInfo[i][j]]);
						else
							GUI.DrawTexture(new Rect(100 + (SPACING_x * j), 200 + (SPACING_y * i), SPACING_width, SPACING_height), redX);
					}
				}
			}

			if (cooldown_ingredient > 0.0f)
			{
				GUI.color = Color.black;
				GUI.DrawTexture(new Rect(550, 350, 100, 25), bartex);
				GUI.color = Color.gray;
				// The mixing bar shrinks from 100 px to 0 over the 0.5 s mixing cooldown.
				GUI.DrawTexture(new Rect(550, 350, 100 * (cooldown_ingredient/0.5f), 25), bartex);
				GUI.color = Color.white;

				GUI.Label(new Rect(550, 350, 100, 25), "Mixing...");
			}
			if (!exploded)
			{
				for (int j = 0; j < complexity; j++)
				{
					if (GUI.Button (new Rect (380 + (j * 80), 450, 75, 75), components[j], noStyle))
					{
						// Gameplay also refuses a mix while that ingredient is restocking.
						if (ingredient_quantity[j] > 0 && cooldown_ingredient <= 0.0f && cooldown_restock[j] <= 0.0f)
						{
							flavor++;
							ingredient_quantity[j]--;
							// The cell is revealed before dish is overwritten, since the index
							// must be the dish being mixed into.
							CBReveal[dish][j] = true;
							cooldown_ingredient = 0.5f;
							dish = CBInfo[dish][j];
							if (dish == -1)
								exploded = true;
						}
					}
					GUI.Label (new Rect (380 + (j * 80), 450, 75, 75), "x" + ingredient_quantity[j], noStyle);

					if (cooldown_restock[j] <= 0.0f && ingredient_quantity[j] < 10)
					{
						if (GUI.Button(new Rect(380 + (j * 80), 530, 75, 50), "RESTOCK!"))
						{
							cooldown_restock[j] = 5.0f;
							ingredient_quantity[j] = 0;
						}
					}
					else if (cooldown_restock[j] > 0.0f)
					{
						GUI.color = Color.black;
						GUI.DrawTexture(new Rect(380 + (j * 80), 530, 75, 25), bartex);
						GUI.color = Color.gray;
						GUI.DrawTexture(new Rect(380 + (j * 80), 530, (75 * (cooldown_restock[j]/5.0f)), 25), bartex);
						GUI.color = Color.white;
						GUI.Label(new Rect(380 + (j * 80), 530, 75, 25), "Restocking...");
					}

				}
			}

			else if (exploded)
			{
				if (GUI.Button (new Rect (380, 450, 400, 75), "It blew up! Click for new mush!"))
				{
					dish = 0;
					flavor = 0;
					exploded = false;
				}
			}

			for (int i = 0; i < orders.Count; i++)
			{
				// Tickets slide left as time runs out: x = -100 + 900 * timeleft/(difficulty*3).
				// At difficulty 3, a fresh 9 s ticket sits at 800 and an expiring one at -100.
				if (GUI.Button(new Rect(-100 + (900 * (orders[i].timeleft/(difficulty * 3.0f))), -5, 69, 100), dishes[orders[i].requirement], ticketStyle))
				{
					if (dish == orders[i].requirement)
					{
						money += orders[i].value;
						tipbonus = 0;
						// A tip of 20% of the value is paid if more than 0.3*difficulty*complexity
						// seconds remain. At 3 dishes and 2 ingredients that is 1.8 s, so a
						// 20-value order earns 4 extra.
						if (orders[i].timeleft > 0.30f * difficulty * complexity)
							tipbonus += (int)(orders[i].value * 0.2f);
						if (flavor >= 4) //flavor bonus
						{
							// Mixes beyond three add to satisfaction. For example, 5 mixes add 2.
							satisfaction += flavor-3;
							if (satisfaction > 10)
								satisfaction = 10;
						}
						flavor = 0; //Reset
						money += tipbonus;
						orders.RemoveAt(i);
						i--;
						dish = 0;
					}
					else
					{
						// A wrong dish loses half the value with integer division (a value of 30
						// loses 15) and costs two satisfaction points.
						money -= orders[i].value/2;
						orders.RemoveAt(i);
						i--;
						satisfaction -= 2;
						dish = 0;
					}
				}
			}

			// The game-over check runs after this one, so if both conditions hold on the same
			// frame, "gameover" wins.
			if (money >= money_to_next)
				gamestate = "nextlevel";

			if (satisfaction <= diff_FireThreshold)
				gamestate = "gameover";
		}

		else if (gamestate == "nextlevel")
		{
			if (GUI.Button(new Rect(250, 250, 300, 100), "Good work! You've made it through your shift! But before you know it, another day begins...", tutStyle))
			{
				// Advances to the next level's table entry. SetStage then resets stock, orders,
				// grid and score.
				gamelevel++;
				SetStage();
				gamestate = "gameplay";
			}
		}

		else if (gamestate == "gameover")
		{
			if (GUI.Button(new Rect(250, 250, 300, 100), "Your inability to cook food you know nothing about has gotten you fired!\n\nClick here to try again.", tutStyle))
			{
				// gamelevel is left unchanged, so the player replays the same level with a freshly
				// rolled grid.
				SetStage();
				gamestate = "gameplay";
			}
		}
	}

	/// <summary>
	/// Resets the grid to all -1, places each target dish at random, then fills row 0's empty
	/// cells. Values of 1, or values above the maxima, are rejected. Because placement never writes
	/// row 0 and row 0 only receives results 1..outcomes-1, no mix ever produces dish 0, so it is
	/// reached only by resetting.
	/// </summary>
	void BuildBook(int outcomes, int options) //at least two outcomes (including nothing), and two options
	{
		if (outcomes > MAX_DIFFICULTY || options > MAX_COMPLEXITY || options == 1 || outcomes == 1)
		{
			Debug.Log ("BUILDBOOK PARAMETERS BAD!");
			return;
		}
		for (int i = 0; i < MAX_DIFFICULTY; i++)
		{
			for (int j = 0; j < MAX_COMPLEXITY; j++)
			{
				CBInfo[i][j] = -1;
				// Reveal flags return to the debug setting, which hides the cheat sheet each time
				// the book is rebuilt unless that flag is on.
				CBReveal[i][j] = DEBUG_SHOW_RECIPES;
			}
		}
		// ceil(options/2) passes. For example, 5 ingredients give 3 passes, and 2 ingredients give
		// 1.
		for (int i = 0; i < Mathf.CeilToInt(options/2.0f); i++)
		{
			for (int k = 1; k < outcomes; k++) //ensure each outcome is possible
			{
				bool placed = false;
				while (!placed)
				{
					placed = false;
					// Unity's integer Random.Range excludes its upper bound, so j runs from 1 to
					// outcomes-1 and l covers every active ingredient column.
					int j = Random.Range(1, outcomes);
					int l = Random.Range(0, options);
					// Each pass of the outer loop places every target dish 1..outcomes-1 once
					// more, so each one is placed ceil(options/2) times. With 3 dishes and 2
					// ingredients, that is one pass and 2 assignments. The random search only ends
					// once it finds a free cell in rows 1..outcomes-1 whose row differs from k.
					if (CBInfo[j][l] == -1 && j != k) //We're assigning "from this to another this". If CBInfo[j][l] == k, then from j you can get k. Also, no self-morphing
					{
						CBInfo[j][l] = k;
						placed = true;
					}
					else
						placed = false;
				}
			}
		}
		// Row 0's empty cells get random results from 1 to outcomes-1, so mixes from the starting
		// dish never explode. Repeats are allowed here.
		for (int i = 0; i < options; i++)
		{
			if (CBInfo[0][i] == -1) //start the book by replacing all of the top row with alternative options (so the book doesn't have rows of zero)
				CBInfo[0][i] = Random.Range(1, outcomes);
		}
	}

	/// <summary>
	/// Loads the level's numbers and resets play state. It must run after Start has allocated the
	/// arrays.
	/// </summary>
	public void SetStage()
	{
		switch (gamelevel)
		{
		case 0:
			difficulty = 3;
			complexity = 2;		
			money_to_next = 200;
			diff_OrderCDMin = 3.0f;
			diff_OrderCDMax = 5.0f; 
			diff_FireThreshold = -5;
			break;
		case 1:
			difficulty = 4;
			complexity = 3;		
			money_to_next = 300;
			diff_OrderCDMin = 2.0f;
			diff_OrderCDMax = 5.0f; 
			diff_FireThreshold = -5;
				break;
		case 2:
			difficulty = 5;
			complexity = 3;	
			money_to_next = 400;
			diff_OrderCDMin = 2.0f;
			diff_OrderCDMax = 5.0f; 
			diff_FireThreshold = -5;
			break;
		case 3:
			difficulty = 6;
			complexity = 4;	
			money_to_next = 500;
			diff_OrderCDMin = 2.0f;
			diff_OrderCDMax = 4.0f; 
			diff_FireThreshold = -5;
			break;
		case 4:
			difficulty = 7;
			complexity = 4;
			money_to_next = 600;
			diff_OrderCDMin = 2.0f;
			diff_OrderCDMax = 4.0f; 
			diff_FireThreshold = -5;
			break;
		case 5:
			difficulty = 7;
			complexity = 5;
			money_to_next = 700;
			diff_OrderCDMin = 2.0f;
			diff_OrderCDMax = 4.0f; 
			diff_FireThreshold = -5;
					break;
		default:
			difficulty = 7;
			complexity = 5;
			// From level 6 on, the target grows by 100 per level. For example, level 8 needs 1100.
			money_to_next = 900 + 100 * (gamelevel-6);
			diff_OrderCDMin = 2.0f;
			diff_OrderCDMax = 3.0f; 
			diff_FireThreshold = -5;
			break;
		}


		// Only the active ingredients have their stock and restock timers restored.
		for (int i = 0; i < complexity; i++)
		{
			ingredient_quantity[i] = 10;
			cooldown_restock[i] = 0.0f;
			cooldown_ingredient = 0.0f;
		}

		// Clears the pending tickets and resets the dish, satisfaction and money for the new
		// stage. cooldown_order carries over.
		orders.Clear(); //New customer base
		exploded = false;
		BuildBook(difficulty, complexity);
		dish = 0;
		satisfaction = 0;
		money = 0;
	}
}

public class GameOrder
{
	public int requirement;
	public int restriction;
	public float timeleft;
	public int value;

	/// <summary>
	/// requirement uses Unity's exclusive upper bound, giving 1..difficulty-1, so tickets never ask
	/// for dish 0. The value is ten times the dish index, so dish 4 pays 40.
	/// </summary>
	public GameOrder(int difficulty, float timeallowedforticket)
	{
		requirement = Random.Range(1, difficulty);
		restriction = -1;
		timeleft = timeallowedforticket;
		value = requirement * 10;
	}

	public void UpdateTimer()
	{
		// Counting stops once the time reaches zero, so timeleft ends at or just below 0, which
		// Update treats as expired.
		if (timeleft > 0.0f)
		{
			timeleft -= Time.deltaTime;
		}
	}
}
