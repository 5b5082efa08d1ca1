/*
 * Plays a CookBook through GameHost as a player would, and checks its rules against what each
 * repaint records and against the book's public fields. Helpers find buttons by the text or
 * texture name they show, click them by their number, and read bin counts and satisfaction back
 * out of recorded labels. Route searches CBInfo breadth-first for ingredients that turn one dish
 * into another without an explosion. Cook presses those ingredients, and PlayShift chains routes
 * into served orders until the state leaves "gameplay".
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Each test plays the game as the example joins it: the GameHost's set-up, frames and clicks.
public class GameTests
{
	const float FRAME = GameHost.FRAME;

	static void Press(GameHost host, string content)
	{
		// FindIndex gives -1 when no button matches, so Click gets 0, returns false and the
		// assertion fails with the message. When several buttons match, the first one drawn wins.
		Assert.True(host.Click(host.Buttons().FindIndex(draw => draw.content.Contains(content)) + 1), "no button " + content);
	}

	static void Bubble(GameHost host)
	{
		// Clicks the last button drawn in the pass, which is how the tutorial tests advance the
		// bubble.
		Assert.True(host.Click(host.Buttons().Count));
	}

	static bool Shows(GameHost host, string kind, string content)
	{
		return host.drawn.Exists(draw => draw.kind == kind && draw.content.Contains(content));
	}

	static bool ShowsCell(GameHost host, int dish, int ingredient, string content)
	{
		// Matches a chart cell by its position: x is 100 + 50 × ingredient and y is 200 + 50 ×
		// dish, so dish 1 with ingredient 0 sits at (100, 250). The texture name must match
		// exactly.
		return host.drawn.Exists(draw => draw.kind == "texture" && draw.content == content && draw.rect.x == 100 + 50 * ingredient && draw.rect.y == 200 + 50 * dish);
	}

	static List<int> Counts(GameHost host)
	{
		List<int> counts = new List<int>();
		// A quoted label such as "x9" becomes 9, because Trim strips both quotes and the x. The
		// counts keep the order they were drawn in.
		foreach (GUI.Draw draw in host.drawn)
			if (draw.kind == "label" && draw.content.StartsWith("\"x"))
				counts.Add(int.Parse(draw.content.Trim('"', 'x')));
		return counts;
	}

	static int Satisfaction(GameHost host)
	{
		GUI.Draw label = host.drawn.Find(draw => draw.content.StartsWith("\"Customer Satisfaction:"));
		// Takes the text after the colon, such as " -2", which int.Parse accepts with its leading
		// space. If no such label was drawn, Find returns null and the next access throws.
		return int.Parse(label.content.Trim('"').Substring("Customer Satisfaction:".Length));
	}

	// The level and what SetStage sets for it: difficulty, complexity and income target.
	static (int, int, int, int) Stage(CookBook book)
	{
		return (book.gamelevel, book.difficulty, book.complexity, book.money_to_next);
	}

	static GameHost Gameplay()
	{
		GameHost host = new GameHost(false);
		Press(host, "Start\\nGame");
		Press(host, "Skip Tutorial");
		return host;
	}

	// The ingredients of a route through the book, at least minimum mixes long, that never explodes.
	static List<int> Route(CookBook book, int from, int to, int minimum)
	{
		// Maps each reached state to the state before it and the ingredient used, and also serves
		// as the visited set. A state is (dish, mixes), with mixes capped at minimum. With minimum
		// 4, counts 0 to 3 stay apart and 4 stands for four or more mixes.
		Dictionary<(int, int), (int, int, int)> previous = new Dictionary<(int, int), (int, int, int)>();
		Queue<(int, int)> queue = new Queue<(int, int)>();
		queue.Enqueue((from, 0));
		while (queue.Count > 0)
		{
			(int dish, int mixes) = queue.Dequeue();
			// With minimum 0 every state has mixes 0, so the first time `to` is dequeued gives a
			// shortest route. When from equals to, the route is empty.
			if (dish == to && mixes == minimum)
			{
				List<int> route = new List<int>();
				// Walks back to the start state and inserts at the front, so the route runs from
				// the first ingredient to the last.
				for ((int, int) state = (dish, mixes); state != (from, 0); )
				{
					(int before, int beforeMixes, int ingredient) = previous[state];
					route.Insert(0, ingredient);
					state = (before, beforeMixes);
				}
				return route;
			}
			for (int j = 0; j < book.complexity; j++)
			{
				(int, int) next = (book.CBInfo[dish][j], Math.Min(mixes + 1, minimum));
				// A -1 cell is an explosion, so that step is never taken. Only the columns below
				// complexity are tried.
				if (next.Item1 != -1 && !previous.ContainsKey(next))
				{
					previous[next] = (dish, mixes, j);
					queue.Enqueue(next);
				}
			}
		}
		throw new InvalidOperationException("no route from " + from + " to " + to);
	}

	static void Cook(GameHost host, List<int> route)
	{
		foreach (int ingredient in route)
		{
			// Reads the expected result before the press changes book.dish. The half-second wait
			// that follows matters because a second press inside it leaves the dish unchanged.
			int result = host.book.CBInfo[host.book.dish][ingredient];
			Press(host, "ingredient" + ingredient);
			Assert.Equal(result, host.book.dish);
			host.Wait(0.5f);
		}
	}

	// Lets frames pass until the condition holds, for a minute at the most.
	static void WaitFor(GameHost host, Func<bool> condition)
	{
		for (int frames = 0; !condition(); frames++)
		{
			// 60 / FRAME is 960 frames, and the condition is checked before each frame passes.
			Assert.True(frames < 60 / FRAME, "waited a minute");
			host.Wait(FRAME);
		}
	}

	static void RestockAll(GameHost host)
	{
		// Counts the RESTOCK buttons first, so that the number of presses is fixed before any bin
		// changes. The five-second wait lets every bin refill.
		for (int bins = host.Buttons().FindAll(draw => draw.content == "\"RESTOCK!\"").Count; bins > 0; bins--)
			Press(host, "RESTOCK!");
		host.Wait(5.0f);
	}

	// Serves the oldest order again and again, restocking when a bin runs low, until the shift ends.
	static void PlayShift(GameHost host)
	{
		CookBook book = host.book;
		for (int served = 0; book.gamestate == "gameplay"; served++)
		{
			// Serving more than 100 orders without the shift ending fails the test.
			Assert.True(served < 100, "the shift does not end");
			WaitFor(host, () => book.orders.Count > 0);
			// Restocks before cooking whenever any bin shows fewer than 3.
			if (Counts(host).Exists(count => count < 3))
				RestockAll(host);
			int requirement = book.orders[0].requirement;
			Cook(host, Route(book, book.dish, requirement, 0));
			Press(host, "dish" + requirement);
		}
	}

	[Fact]
	public void StartGameOpensTheTutorial()
	{
		GameHost host = new GameHost(false);
		Press(host, "Start\\nGame");
		Assert.Equal("tutorial", host.book.gamestate);
		Assert.True(Shows(host, "button", "Because capitalism"));
	}

	[Fact]
	public void TutorialBubblesLeadToGameplayAndThePracticeOrderPays()
	{
		GameHost host = new GameHost(false);
		CookBook book = host.book;
		Press(host, "Start\\nGame");
		for (int step = 0; step < 12; step++)
		{
			Bubble(host);
			// After bubble 3 only cells that hold a result are revealed. After bubble 4 every cell
			// in the first 3 rows and 2 columns is revealed, explosions included.
			for (int i = 0; i < 3 && (step == 3 || step == 4); i++)
				for (int j = 0; j < 2; j++)
					Assert.Equal(step == 4 || book.CBInfo[i][j] != -1, book.CBReveal[i][j]);
		}
		Assert.Equal("gameplay", book.gamestate);
		Assert.Equal((0, 3, 2, 200), Stage(book));

		host = new GameHost(false);
		book = host.book;
		Press(host, "Start\\nGame");
		// Six bubbles bring the single practice order. Serving it pays its plain value and moves
		// tutorialstep to 7.
		for (int step = 0; step < 6; step++)
			Bubble(host);
		GameOrder order = Assert.Single(book.orders);
		Cook(host, Route(book, 0, order.requirement, 0));
		Press(host, "dish" + order.requirement);
		Assert.Equal((7, order.value), (book.tutorialstep, book.money));
		Assert.Empty(book.orders);
	}

	[Fact]
	public void SkipTutorialStartsLevelZero()
	{
		GameHost host = Gameplay();
		Assert.Equal("gameplay", host.book.gamestate);
		Assert.Equal((0, 3, 2, 200), Stage(host.book));
	}

	[Fact]
	public void MixingRevealsCellsWaitsAndExplodes()
	{
		GameHost host = Gameplay();
		CookBook book = host.book;
		int result = book.CBInfo[0][0];
		Press(host, "ingredient0");
		Assert.Equal(result, book.dish);
		Assert.True(ShowsCell(host, 0, 0, "dish" + result));
		// Bin 0 went from 10 to 9. The second press comes within half a second, so neither the
		// dish nor the counts change.
		Assert.Equal(new List<int> { 9, 10 }, Counts(host));
		Press(host, "ingredient1");
		Assert.Equal(result, book.dish);
		Assert.Equal(new List<int> { 9, 10 }, Counts(host));
		host.Wait(0.5f);

		// At difficulty 3 row 1 holds one result and one explosion.
		int ingredient = Array.IndexOf(book.CBInfo[1], -1);
		Cook(host, Route(book, book.dish, 1, 0));
		Press(host, "ingredient" + ingredient);
		Assert.True(book.exploded);
		Assert.True(ShowsCell(host, 1, ingredient, "redX"));
		// Dismissing the explosion resets the dish to 0 and brings back the ingredient buttons.
		Press(host, "It blew up!");
		Assert.Equal((false, 0), (book.exploded, book.dish));
		Assert.True(Shows(host, "button", "ingredient0"));
	}

	[Fact]
	public void RestockEmptiesTheBinAndRefillsItAfterFiveSeconds()
	{
		GameHost host = Gameplay();
		Press(host, "ingredient0");
		host.Wait(0.5f);
		Press(host, "RESTOCK!");
		Assert.Equal(0, Counts(host)[0]);
		Assert.True(Shows(host, "label", "Restocking..."));
		int dish = host.book.dish;
		Press(host, "ingredient0");
		Assert.Equal(dish, host.book.dish);
		// The refill lands exactly on the frame that reaches five seconds, which is 80 frames of
		// 0.0625.
		host.Wait(5.0f - FRAME);
		Assert.Equal(0, Counts(host)[0]);
		host.Wait(FRAME);
		Assert.Equal(10, Counts(host)[0]);
	}

	[Fact]
	public void AnOrderLeftForItsTimeExpires()
	{
		GameHost host = Gameplay();
		host.Wait(FRAME);
		GameOrder order = Assert.Single(host.book.orders);
		// Counting the frame where it appeared, the order lasts 144 frames, or 9 seconds. When it
		// expires it costs its value and one point of satisfaction.
		host.Wait(9.0f - FRAME);
		Assert.Contains(order, host.book.orders);
		host.Wait(FRAME);
		Assert.DoesNotContain(order, host.book.orders);
		Assert.Equal(-order.value, host.book.money);
		Assert.Equal(-1, Satisfaction(host));
	}

	[Fact]
	public void ServingPaysTheRightDishWithTipAndChargesTheWrongOne()
	{
		GameHost host = Gameplay();
		CookBook book = host.book;
		host.Wait(FRAME);
		GameOrder order = book.orders[0];
		Cook(host, Route(book, 0, order.requirement, 0));
		Press(host, "dish" + order.requirement);
		// The tip is 20% in integer arithmetic, so a value of 50 pays 60.
		Assert.Equal(order.value * 6 / 5, book.money);
		Assert.DoesNotContain(order, book.orders);
		Assert.Equal((0, 0), (book.dish, Satisfaction(host)));

		WaitFor(host, () => book.orders.Count > 0);
		int money = book.money;
		order = book.orders[0];
		Press(host, "dish" + order.requirement);
		// A wrong dish charges half the value, rounded toward zero, and takes 2 satisfaction.
		Assert.Equal(money - order.value / 2, book.money);
		Assert.DoesNotContain(order, book.orders);
		Assert.Equal(-2, Satisfaction(host));
	}

	[Fact]
	public void ReachingTheIncomeTargetLeadsToTheNextLevel()
	{
		GameHost host = Gameplay();
		PlayShift(host);
		Assert.Equal("nextlevel", host.book.gamestate);
		Press(host, "Good work!");
		Assert.Equal("gameplay", host.book.gamestate);
		// Level 1 raises the stage to difficulty 4, complexity 3 and a target of 300.
		Assert.Equal((1, 4, 3, 300), Stage(host.book));
	}

	[Fact]
	public void FiredAtTheThresholdAndRetryKeepsTheLevel()
	{
		GameHost host = Gameplay();
		CookBook book = host.book;
		PlayShift(host);
		Press(host, "Good work!");
		WaitFor(host, () => book.orders.Count > 1);
		Press(host, "dish" + book.orders[0].requirement);
		Press(host, "dish" + book.orders[0].requirement);
		// Two wrong servings at -2 each leave satisfaction at -4. The expiry that follows is
		// expected to end the game.
		Assert.Equal(-4, Satisfaction(host));
		Press(host, "ingredient0");
		WaitFor(host, () => book.orders.Count > 0);
		GameOrder first = book.orders[0];
		WaitFor(host, () => !book.orders.Contains(first));
		Assert.Equal("gameover", book.gamestate);
		Press(host, "try again");
		// Trying again keeps level 1, sets money to 0 and hides every cell.
		Assert.Equal(("gameplay", 1, 4, 0), (book.gamestate, book.gamelevel, book.difficulty, book.money));
		Assert.DoesNotContain(book.CBReveal, row => Array.IndexOf(row, true) >= 0);
	}

	[Fact]
	public void ShowRecipesRevealsTheWholeChart()
	{
		GameHost host = new GameHost(true);
		int[][] chart = host.book.CBInfo;
		Press(host, "Start\\nGame");
		Bubble(host);
		for (int i = 0; i < 3; i++)
			for (int j = 0; j < 2; j++)
				Assert.True(ShowsCell(host, i, j, chart[i][j] == -1 ? "redX" : "dish" + chart[i][j]));
	}

	[Fact]
	public void EveryLevelsBookStartsSafeReachesEveryDishAndStaysInItsSize()
	{
		CookBook book = new GameHost(false).book;
		// Counting down from level 6 builds each smaller stage over a larger one's chart, so cells
		// outside the new size must read -1.
		for (int level = 6; level >= 0; level--)
			for (int build = 0; build < 50; build++)
			{
				book.gamelevel = level;
				book.SetStage();
				List<int> results = new List<int>();
				for (int i = 0; i < book.MAX_DIFFICULTY; i++)
					for (int j = 0; j < book.MAX_COMPLEXITY; j++)
					{
						int result = book.CBInfo[i][j];
						bool inside = i < book.difficulty && j < book.complexity;
						// Row 0 never explodes. No result is the row's own dish, and every result
						// stays below difficulty.
						Assert.True(inside ? result >= (i == 0 ? 1 : -1) && result < book.difficulty && result != i : result == -1, "cell " + i + "," + j);
						results.Add(result);
					}
				// Every dish from 1 up to difficulty - 1 can be reached from some cell.
				for (int k = 1; k < book.difficulty; k++)
					Assert.Contains(k, results);
			}
	}

	[Fact]
	public void FlavourFromFourMixesRaisesSatisfactionUpToTen()
	{
		GameHost host = Gameplay();
		CookBook book = host.book;
		bool four = false, capped = false;
		for (int round = 0; round < 20 && !(four && capped); round++)
		{
			RestockAll(host);
			WaitFor(host, () => book.orders.Exists(fresh => fresh.timeleft == 9.0f));
			GameOrder order = book.orders.Find(fresh => fresh.timeleft == 9.0f);
			// Asks for at least four mixes. If that route is longer than four, or a four-mix serve
			// was already seen, it asks for at least nine to push satisfaction past the cap.
			List<int> route = Route(book, 0, order.requirement, 4);
			if (four || route.Count > 4)
				route = Route(book, 0, order.requirement, 9);
			Cook(host, route);
			// Expects satisfaction to rise by mixes - 3, so 4 mixes add 1 and 9 add 6, capped at
			// 10.
			int satisfaction = Satisfaction(host) + route.Count - 3;
			Press(host, "dish" + order.requirement);
			Assert.Equal(Math.Min(10, satisfaction), Satisfaction(host));
			four |= route.Count == 4 && satisfaction <= 10;
			capped |= satisfaction > 10;
		}
		Assert.True(four && capped);
	}

	[Fact]
	public void NoTipWhenSlow()
	{
		GameHost host = Gameplay();
		CookBook book = host.book;
		host.Wait(FRAME);
		GameOrder order = book.orders[0];
		Cook(host, Route(book, 0, order.requirement, 0));
		// Waits until 0.3 × 3 × 2 = 1.8 seconds or less remain. Serving after that is expected to
		// pay the value without a tip.
		WaitFor(host, () => order.timeleft <= 0.3f * 3 * 2);
		int money = book.money;
		Press(host, "dish" + order.requirement);
		Assert.Equal(money + order.value, book.money);
	}
}
